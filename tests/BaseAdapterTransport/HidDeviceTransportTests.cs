using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseAdapterTransport.Core.Transport;
using Core.Adapters;
using HidUtils;
using Xunit;

namespace Tests.BaseAdapterTransport
{
    // 002's USB HID channel against a HidSharp device kept in the tests.
    public class HidDeviceTransportTests
    {
        private readonly FakeDeviceList list = new FakeDeviceList();
        private readonly FakeHidDevice device = new FakeHidDevice("/dev/hidraw-test");

        public HidDeviceTransportTests()
        {
            list.Devices.Add(device);
            // UsbAdapterUtils.Devices is static, so this replaces the device list for the whole
            // process.
            UsbAdapterUtils.Devices = list;
        }

        /// <summary>
        /// 65 bytes: report id 0, the given byte, then 63 zero bytes.
        /// </summary>
        private static byte[] Report(byte first) => new byte[] { 0, first }.Concat(new byte[63]).ToArray();

        [Fact]
        public void OpensWritesReadsAndClosesOnDetach()
        {
            using (var holder = new TransportChannelFactory(new CancellationTokenSource())
                       .CreateTransportChannel("lon://panel/?usb=/dev/hidraw-test", new AdapterDescription(), out var hid))
            {
                Assert.True(holder.Open(CancellationToken.None));
                // The IDs must come from the fake device: 0x1234, 0x5678 and release 0x0102.
                Assert.Equal(new[] { 0x1234, 0x5678, 0x0102 }, new[] { hid.VendorId, hid.ProductId, hid.Version });

                Assert.True(holder.Write(Report(0x42)));
                // The report reaches the stream as written, with the payload still in byte 1.
                Assert.Equal(0x42, device.Stream.Output.Single()[1]);

                // A report whose byte 1 has no data bits is filler and is skipped.
                device.Stream.Input.Add(Report(0x80));
                device.Stream.Input.Add(Report(0x05));
                Assert.Equal(0x05, holder.Read(1000)[1]);

                // The same with the default timeout.
                device.Stream.Input.Add(Report(0x80));
                device.Stream.Input.Add(Report(0x06));
                Assert.Equal(0x06, holder.Read()[1]);

                // No report within the timeout (HidSharp throws TimeoutException): nothing read, the device stays open.
                Assert.Null(holder.Read(100));
                Assert.True(holder.IsOpen);

                // Detach is simulated by an emptied list plus a Changed event; the holder must
                // close without any Read.
                list.Devices.Clear();
                list.Changed();
                Assert.False(holder.IsOpen);
            }
        }

        [Fact]
        public void CancelIoStopsARunningRead()
        {
            using (var holder = new TransportChannelFactory(new CancellationTokenSource())
                       .CreateTransportChannel("/dev/hidraw-test", new AdapterDescription(), out _))
            {
                Assert.True(holder.Open(CancellationToken.None));
                using (var feeding = new CancellationTokenSource())
                {
                    // Zero reports are filler, so the read keeps skipping them and cannot finish
                    // before CancelIo.
                    var filler = Task.Factory.StartNew(() =>
                    {
                        while (!feeding.IsCancellationRequested)
                        {
                            device.Stream.Input.Add(Report(0));
                            Thread.Sleep(20);
                        }
                    }, TaskCreationOptions.LongRunning);

                    var read = Task.Factory.StartNew(() => holder.Read(5000), TaskCreationOptions.LongRunning);
                    // Waits until the read is inside the stream, so CancelIo stops a running read,
                    // not one yet to start.
                    Assert.True(AdapterDeviceTests.WaitFor(() => device.Stream.Reads > 0));
                    holder.CancelIo();

                    // 3000 ms is below the read's 5000 ms timeout, so finishing in time shows the
                    // cancel ended it.
                    Assert.True(read.Wait(3000));
                    // A cancelled read gives null, not an exception.
                    Assert.Null(read.Result);
                    feeding.Cancel();
                    filler.Wait();
                }
            }
        }
    }
}
