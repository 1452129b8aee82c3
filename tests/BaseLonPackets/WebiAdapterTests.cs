/*
 * Runs WebiAdapter against a LonAdapterEmulator on a local TCP port. The emulator answers as an
 * adapter with NID AdapterNid and version 3, and passes packets on to two LonDevice objects in
 * domain 0x21, subnet 2, nodes 5 and 6. Each test opens the adapter by URI and drives one feature,
 * then checks the result through the adapter and in the emulator's or devices' state. xUnit
 * creates a new instance per test, and Dispose closes the adapter before the emulator.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using BaseAdapter.Address;
using BaseAdapter.Exceptions;
using BaseAdapterTransport.Core.Transport;
using BaseLonPackets;
using BaseLonPackets.Packets;
using Core;
using LonAdapterDevice;
using Xunit;

namespace Tests.BaseLonPackets
{
    // 006_BaseLonPackets: the WEBI adapter opened by its URI on the device stand-in (adapter plus
    // LON devices behind 002's encrypted TCP channel).
    public class WebiAdapterTests : IDisposable
    {
        private static readonly byte[] AdapterNid = { 0x05, 0xA0, 0xA1, 0xA2, 0xA3, 0xA4 };

        /// <summary>
        /// The third argument is the value GetVersion later reports (3).
        /// </summary>
        private readonly LonAdapterEmulator emulator = new LonAdapterEmulator("secret", AdapterNid, 3);
        private readonly LonDevice first = new LonDevice(new byte[] { 0x05, 1, 2, 3, 4, 5 }, new byte[] { 0x91, 0, 0, 0, 0, 0x10, 0, 1 });
        /// <summary>
        /// Node 6 is the one the tunnel test routes through.
        /// </summary>
        private readonly LonDevice gateway = new LonDevice(new byte[] { 0x05, 1, 2, 3, 4, 6 }, new byte[] { 0x92, 0, 0, 0, 0, 0x20, 0, 1 });
        private readonly WebiAdapter adapter = new WebiAdapter();

        public WebiAdapterTests()
        {
            // Both devices share domain 0x21 and subnet 2, and differ only in node.
            first.Configure(new byte[] { 0x21 }, 2, 5);
            gateway.Configure(new byte[] { 0x21 }, 2, 6);
            emulator.Devices.Add(first);
            emulator.Devices.Add(gateway);
        }

        public void Dispose()
        {
            adapter.Dispose();
            emulator.Dispose();
        }

        /// <summary>
        /// The password part must match the emulator's "secret".
        /// </summary>
        private string Uri => $"lon://secret@127.0.0.1:{emulator.Port}/";

        /// <summary>
        /// Subnet 2 matches the devices' Configure calls. Only the encryption test passes a key.
        /// </summary>
        private static IAddres At(byte node, byte[] key = null)
        {
            var address = new ComAddress(new byte[] { 0x21 }, 1, 2, node);
            address.SetCryptoKey(key);
            return address;
        }

        private void Open()
        {
            adapter.Open(Uri);
        }

        [Fact]
        public void OpenReadsTheAdapterAddressAndVersion()
        {
            string opened = null;
            // The event carries the URI the adapter was opened with.
            adapter.AdapterStateChanged += (s, e) => opened = e.ConnectionPort;

            Open();

            Assert.True(adapter.IsOpen());
            Assert.Equal(3, adapter.GetVersion());
            Assert.Equal(Uri, opened);
            Assert.Equal(1, adapter.GetAddress().SegmentAddres);
            // Without an address to move to, the adapter stays at subnet 1, node 126. Byte 7 of
            // its domain entry then reads 0xFE, which is 0x80 | 126.
            Assert.Equal(126, adapter.GetAddress().NodeAddres);
        }

        [Fact]
        public void OpenWithAddressMovesTheAdapterToIt()
        {
            var address = new ComAddress(new byte[] { 0x21 }, 1, 1, 10);
            // The same NID as the emulated adapter, so the adapter is accepted and moved.
            address.SetNID(AdapterNid);

            adapter.OpenWithAddress(Uri, address, null);

            Assert.True(adapter.IsOpen());
            // Byte 7 of domain entry 0 is 0x80 | node, so node 10 gives 0x8A.
            Assert.Equal(0x8A, emulator.Domain(0)[7]);
            Assert.Equal(10, adapter.GetAddress().NodeAddres);
        }

        [Fact]
        public void OpenWithAddressOfAnotherAdapterFails()
        {
            var address = new ComAddress(new byte[] { 0x21 }, 1, 1, 10);
            // This NID is not the emulator's, so the open is refused.
            address.SetNID(new byte[] { 0x05, 0, 0, 0, 0, 1 });

            var error = Assert.Throws<ReplaceAdapterException>(() => adapter.OpenWithAddress(Uri, address, null));

            Assert.Equal(Uri, error.Port);
            // The domain entry keeps the default node 126 (0xFE), because nothing was moved.
            Assert.Equal(0xFE, emulator.Domain(0)[7]);
        }

        [Fact]
        public void FailedOpenAgainLeavesTheAdapterClosed()
        {
            var address = new ComAddress(new byte[] { 0x21 }, 1, 1, 10);
            address.SetNID(new byte[] { 0x05, 0, 0, 0, 0, 1 });
            Open();

            // A failed OpenWithAddress on an already open adapter leaves it closed, not still open
            // on the old link.
            Assert.Throws<ReplaceAdapterException>(() => adapter.OpenWithAddress(Uri, address, null));
            Assert.False(adapter.IsOpen());

            Open();
            adapter.SetCommand(null, 0x200, new byte[] { 0 }, 0); // the type byte of an unknown adapter

            // Opening after the type byte has changed fails too, and again leaves the adapter
            // closed.
            Assert.Throws<OpenAdapterException>(() => Open());
            Assert.False(adapter.IsOpen());
        }

        /// <summary>
        /// The second URI goes through the usb scheme over IP, so both wire forms are checked with
        /// the same memory calls.
        /// </summary>
        [Theory]
        [InlineData("lon://secret@127.0.0.1:{0}/")]
        [InlineData("lon://secret@panel/?ip=127.0.0.1:{0}&scheme=usb")]
        public void WriteAndReadDeviceMemory(string uri)
        {
            adapter.Open(string.Format(uri, emulator.Port));

            Assert.True(adapter.Write(At(5), new byte[] { 1, 2, 3 }, 3, 0x0120, AdapterMemoryOperations.MainExtRAM));

            Assert.Equal(new byte[] { 1, 2, 3 }, adapter.Read(At(5), 3, 0x0120, AdapterMemoryOperations.MainExtRAM).Data);
            // Internal RAM at the same offset is a separate space and still reads zero.
            Assert.Equal(new byte[3], adapter.Read(At(5), 3, 0x0120, AdapterMemoryOperations.MainIntRAM).Data);
            // A null address with AdapterRAM reads the adapter itself: its type byte and the
            // version 3.
            Assert.Equal(new byte[] { LonAdapterEmulator.AdapterType, 3 },
                         adapter.Read(null, 2, 0, AdapterMemoryOperations.AdapterRAM).Data);
        }

        [Fact]
        public void LinkClosedWhileIdleIsOpenedAgainByTheNextCommand()
        {
            Open();
            Assert.True(adapter.Write(At(5), new byte[] { 7 }, 1, 0x0130, AdapterMemoryOperations.MainExtRAM));
            // The private fields are looked up by name. If port or holder is renamed, GetField
            // returns null and the test fails at run time.
            var port = typeof(BaseComWebiAdapter).GetField("port", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adapter);
            var holder = (ITransportHolder)typeof(TransportPort).GetField("holder", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(port);

            holder.Close(); // as the holder's inactivity timeout does

            // The adapter still reports open. The read below must reopen the link on its own and
            // see the byte written before.
            Assert.True(adapter.IsOpen());
            Assert.Equal(new byte[] { 7 }, adapter.Read(At(5), 1, 0x0130, AdapterMemoryOperations.MainExtRAM).Data);
        }

        [Fact]
        public void DeviceInAnotherDomainMovesTheAdapterThere()
        {
            Open();
            // The device moves to domain 0x22 after the adapter has opened in 0x21.
            first.Configure(new byte[] { 0x22 }, 2, 5);
            var address = new ComAddress(new byte[] { 0x22 }, 1, 2, 5);

            Assert.NotNull(adapter.Read(address, 1, 0, AdapterMemoryOperations.MainIntRAM));

            // Reaching the device moved the adapter's domain entry to 0x22, while its node stays
            // 126.
            Assert.Equal(0x22, emulator.Domain(0)[0]);
            Assert.Equal(0x22, adapter.GetAddress().DomenID[0]);
            Assert.Equal(126, adapter.GetAddress().NodeAddres);
        }

        [Fact]
        public void AcknowledgedCommandWritesAndRequestReadsBack()
        {
            Open();

            // 0x25 is the code the packet tests name ACKN. It writes 9, 8 after the bytes 00 40,
            // and the 0x23 request with the same two leading bytes reads 2 bytes back.
            var written = adapter.SetCommand(At(5), 0x25, new byte[] { 0x00, 0x40, 9, 8 }, 0);
            var read = adapter.SetCommand(At(5), 0x23, new byte[] { 0x00, 0x40, 2 }, 0);

            Assert.NotNull(written);
            Assert.Equal(new byte[] { 9, 8 }, read.Data);
            Assert.Equal(new byte[] { 3 }, adapter.SetCommand(null, 0x100, new byte[] { 1 }, 1).Data);
        }

        [Fact]
        public void ResetResetsTheDevice()
        {
            Open();

            Assert.True(adapter.Reset(At(5)));

            // Only the addressed device sees the reset.
            Assert.Equal(1, first.Resets);
            Assert.Equal(0, gateway.Resets);
        }

        [Fact]
        public void ServicePinFindsTheDevice()
        {
            Open();
            string name = null;
            byte[] pid = null;
            var found = new ManualResetEventSlim();
            // The delegate may run off the test thread, so its result is handed back through the
            // event.
            adapter.SetDelegate((n, nid, p) => { name = n; pid = p; found.Set(); });

            emulator.PressServicePin(gateway);

            // Waits up to five seconds for the service pin report.
            Assert.True(found.Wait(5000));
            adapter.DeleteDelegate(null);
            // The name is the NID written as colon-separated hex bytes.
            Assert.Equal("05:01:02:03:04:06", name);
            Assert.Equal(gateway.Pid, pid);
        }

        [Fact]
        public void SwitchEncryptionOnKeepsTheDeviceReachableWithTheKey()
        {
            var key = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            Open();
            // The device answers without encryption before the switch.
            Assert.NotNull(adapter.Read(At(5), 2, 0, AdapterMemoryOperations.MainIntRAM));

            Assert.True(adapter.SwitchEncript(At(5), key, true, true));

            Assert.True(first.AuthActive);
            Assert.Equal(key, first.DomainKey);
            // Both sides have switched: the device has auth on with the new key, and the emulator
            // encrypts too.
            Assert.True(emulator.CryptoActive);
            // From here on, addresses must carry the key.
            Assert.True(adapter.Write(At(5, key), new byte[] { 7 }, 1, 0x10, AdapterMemoryOperations.MainIntRAM));
            Assert.Equal(new byte[] { 7 }, adapter.Read(At(5, key), 1, 0x10, AdapterMemoryOperations.MainIntRAM).Data);
        }

        [Fact]
        public void StatisticsCountTheAdaptersTraffic()
        {
            Open();
            adapter.Read(At(5), 1, 0, AdapterMemoryOperations.MainIntRAM);
            adapter.Read(At(6), 1, 0, AdapterMemoryOperations.MainIntRAM);

            var statistics = (RetrieveStatusStruct)adapter.GetStatistics();

            // One Layer2Received count for each of the two reads.
            Assert.Equal(2, statistics.Layer2Received);
        }

        [Fact]
        public void TunnelledReadReachesTheDeviceBehindTheGateway()
        {
            Open();
            // Raw address 0x200120 is MainExtRAM offset 0x0120 plus 0x200000. This is the same
            // shift that turns 0x012345 into "21 23 45" in the packet frames.
            first.WriteMemory(0x200120, new byte[] { 4, 2 }, 0, 2);
            var inner = new Read(At(5), 2, 0x0120, MemType.MainExtRAM, false);

            // Target node 5 is reached through the gateway at node 6, and the returned message
            // carries the inner read's data.
            var message = adapter.SetTunnelCommand(At(6), new TunnelSetCommand(At(5), At(6), At(6), inner, false));

            Assert.Equal(new byte[] { 4, 2 }, message.Data);
        }
    }
}
