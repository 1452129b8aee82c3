using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using BaseAdapterTransport.Core.Transport;
using BaseAdapterTransport.Core.Transport.Impl;
using Core.Adapters;
using LonAdapterDevice;
using Xunit;

namespace Tests.BaseAdapterTransport
{
    // 002 over the loopback stand-in of the adapter's Ethernet port (it echoes every frame).
    public class AdapterDeviceTests : IDisposable
    {
        private readonly AdapterDeviceEmulator device = new AdapterDeviceEmulator("secret");

        public void Dispose() => device.Dispose();

        internal static ITransportHolder Create(string uri) =>
            new TransportChannelFactory(new CancellationTokenSource()).CreateTransportChannel(uri, new AdapterDescription(), out _);

        /// <summary>
        /// Polls every 20 ms and returns false once ms has passed without the condition holding;
        /// the default 10000 ms allows about 500 polls.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms)
                    return false;
                Thread.Sleep(20);
            }

            return true;
        }

        [Theory]
        // "webi": CryptoWebPort over WebPort; frames pass as they are.
        [InlineData("lon://secret@127.0.0.1:{0}/", new byte[] { 1, 2, 3, 4, 5 }, new byte[] { 0x10, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 })]
        // USB scheme over TCP: UsbWrapper(CryptoUsb(WebPort)); byte 0 is the report id.
        [InlineData("lon://secret@panel/?ip=127.0.0.1:{0}&scheme=usb", new byte[] { 0, 1, 2, 3 }, new byte[] { 0, 0x20, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 })]
        public void OpensAndExchangesEncryptedFrames(string uri, byte[] first, byte[] second)
        {
            // The emulator's port is filled into the {0} placeholder of the InlineData URI.
            using (var holder = Create(string.Format(uri, device.Port)))
            {
                Assert.True(holder.Open(CancellationToken.None));
                // Two round trips: the AES chain must stay in step in both directions.
                foreach (var frame in new[] { first, second })
                {
                    Assert.True(holder.Write(frame));
                    Assert.Equal(frame, holder.Read());
                }
            }
        }

        [Fact]
        public void WrongPasswordIsReportedForTheIpChannel()
        {
            using (var holder = Create($"lon://wrong@127.0.0.1:{device.Port}/"))
            {
                Assert.False(holder.Open(CancellationToken.None));
                // Picks the one error whose format starts with the invalid-password prefix, then
                // checks that it is the IP variant and that its first parameter is host and port.
                var error = holder.OpenErrors.Single(e => e.FormatString.StartsWith("@+OpenAdapter.InvalidPassword"));
                Assert.Equal("@+OpenAdapter.InvalidPassword_IP", error.FormatString);
                Assert.Equal("127.0.0.1:" + device.Port, error.Parameters[0]);
            }
        }

        [Fact]
        public void HolderClosesTheIdleLinkAndItsSocket()
        {
            // The password code is taken from a separate URI that shares only the password with
            // the channel's URI.
            var md5 = new Core.Adapters.AdapterUrlConverter(new Uri("lon://secret@x/")).ConnectionPasswordMd5Code;
            var channel = new CryptoWebPort(new WebPort(new Uri($"lon://secret@127.0.0.1:{device.Port}/")), md5, true);
            // With no traffic after one round trip, the test expects the holder to close the link
            // within WaitFor's 10 s, so that the emulator's session disappears and IsOpen turns
            // false.
            using (var holder = new TransportHolder(channel, 1500, 200))
            {
                Assert.True(holder.Open(CancellationToken.None));
                Assert.True(holder.Write(new byte[] { 1 }));
                Assert.NotNull(holder.Read());
                Assert.Single(device.Sessions);

                Assert.True(WaitFor(() => device.Sessions.Count == 0));
                Assert.False(holder.IsOpen);
            }
        }

        [Fact]
        public void WebPortClosesItsSocketAfterItsOwnIdleLimit()
        {
            using (var port = new WebPort(new Uri($"lon://127.0.0.1:{device.Port}/")))
            {
                Assert.True(port.Open(CancellationToken.None));
                Assert.True(WaitFor(() => device.Sessions.Count == 1));

                // As if the link had been idle for 61 s (the limit is 60 s).
                typeof(WebPort).GetField("lastActivityTicks", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(port, Environment.TickCount - 61000);

                Assert.False(port.IsOpen);
                Assert.True(WaitFor(() => device.Sessions.Count == 0));
            }
        }

        [Fact]
        public void WebPortClosesTheSocketOfAFailedConnect()
        {
            // Reserves an ephemeral port and frees it again, so that connects to it are refused.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var refused = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // The token cancels after 300 ms, which ends Open's retrying with
            // OperationCanceledException.
            using (var port = new WebPort(new Uri($"lon://127.0.0.1:{refused}/")))
            using (var stop = new CancellationTokenSource(300))
            {
                // One refused attempt, then the caller gives up.
                Assert.Throws<OperationCanceledException>(() => port.Open(stop.Token));
                var client = (TcpClient)typeof(WebPort).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(port);
                // A null Client on WebPort's private TcpClient is taken as the sign that the
                // socket of the refused connect was released.
                Assert.Null(client.Client);
            }
        }
    }
}
