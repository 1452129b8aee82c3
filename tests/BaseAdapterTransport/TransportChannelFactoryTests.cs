/*
 * Checks how TransportChannelFactory reads an adapter name. It checks the AdapterDescription the
 * factory fills (Name and ConnectionString), the transports the returned holder enables, and
 * whether a HID device is handed out. A URI may ask for several channels at once. A name that is
 * not a lon URI is taken as a USB device path.
 */
using System.Linq;
using System.Threading;
using BaseAdapter.Exceptions;
using BaseAdapterTransport.Core.Transport;
using Core.Adapters;
using Xunit;

namespace Tests.BaseAdapterTransport
{
    // 002: the factory turns an adapter URI (or an old-style USB name) into its channels.
    public class TransportChannelFactoryTests
    {
        /// <summary>
        /// In the sn case, ConnectionString keeps the serial as written, dash included. The
        /// USB-only URI needs no password. With ip, sn and usb together, the flags combine and the
        /// connection string lists every channel. The bare path sets no transport flag yet still
        /// produces a HID device.
        /// </summary>
        [Theory]
        [InlineData("lon://secret@127.0.0.1:5000/", "Ethernet", "webi://127.0.0.1:5000", TransportType.WebPort, false)]
        [InlineData("lon://secret@panel/?ip=127.0.0.1:5000&scheme=usb", "Ethernet", "ethernet+usb://127.0.0.1:5000", TransportType.WebPort, false)]
        [InlineData("lon://secret@panel/?sn=AB-12", "Ethernet", "cloud://CLOUD=AB-12", TransportType.CloudProxy, false)]
        [InlineData("lon://panel/?usb=/dev/hidraw5", "USB", "/dev/hidraw5", TransportType.UsbDevice, true)]
        [InlineData("lon://secret@panel/?ip=127.0.0.1:5000&sn=AB12&usb=/dev/hidraw5", "Ethernet", "webi://127.0.0.1:5000, USB=/dev/hidraw5, CLOUD=AB12",
            TransportType.WebPort | TransportType.CloudProxy | TransportType.UsbDevice, true)]
        // Not an adapter URI (Mono reads it as a file URI): the old-style USB path.
        [InlineData("/dev/hidraw0", "USB", "/dev/hidraw0", TransportType.None, true)]
        public void BuildsTheChannelsTheNameAsksFor(string name, string kind, string connection, TransportType transports, bool usb)
        {
            var description = new AdapterDescription();
            // Uses a new CancellationTokenSource for each factory. The using block disposes the
            // holder.
            using (var holder = new TransportChannelFactory(new CancellationTokenSource()).CreateTransportChannel(name, description, out var hid))
            {
                Assert.Equal(kind, description.Name);
                Assert.Equal(connection, description.ConnectionString);
                Assert.Equal(transports, holder.EnabledTransport);
                Assert.Equal(usb, hid != null);
            }
        }

        [Fact]
        public void NoTransportAtAllIsAnOpenError()
        {
            // Host "panel" with no port and no ip, sn or usb leaves nothing to open. Building the
            // channel therefore throws with exactly one ConnectionPort error.
            var e = Assert.Throws<OpenAdapterException>(() =>
                new TransportChannelFactory(new CancellationTokenSource()).CreateTransportChannel("lon://secret@panel/", new AdapterDescription(), out _));
            Assert.Equal("@+OpenAdapter.ConnectionPort", e.Errors.Single().FormatString);
        }
    }
}
