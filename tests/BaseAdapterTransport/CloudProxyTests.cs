/*
 * Checks the cloud channel end to end. Each test gets a new DevCloudRelay and an
 * AdapterDeviceEmulator registered with it under serial AB1234, and the configuration parameter
 * points the client at the relay before any holder is built. Adapter URIs that carry sn= then open
 * through the relay, and a frame written comes back unchanged on Read. xUnit builds a new instance
 * for every test, so the constructor and Dispose run around each case.
 */
using System;
using System.Linq;
using System.Threading;
using LonAdapterDevice;
using Telvanor.DevCloud.DevCloudClient;
using Xunit;

namespace Tests.BaseAdapterTransport
{
    // 002's cloud channel: the stand-in client talks to the stand-in cloud server, which relays to the
    // device stand-in registered under its serial number.
    public class CloudProxyTests : IDisposable
    {
        private readonly DevCloudRelay cloud = new DevCloudRelay();
        /// <summary>
        /// Its password matches the "secret" user part of every URI below.
        /// </summary>
        private readonly AdapterDeviceEmulator device = new AdapterDeviceEmulator("secret");

        public CloudProxyTests()
        {
            // This must run before any holder is created, since the relay address is taken from
            // this setting.
            Telvanor.Configuration.Configuration.Instance.SetParameter("TelvanorDevCloudAddress", cloud.Address);
            device.RegisterInCloud(cloud.Address, "AB1234");
        }

        public void Dispose()
        {
            device.Dispose();
            cloud.Dispose();
        }

        [Fact]
        public void OpensBySerialNumberAndExchangesFrames()
        {
            // "ab-12%2034" decodes to "ab-12 34". The asserted ident shows the serial upper-cased
            // with the dash and space dropped, which gives AB1234, the registered serial.
            using (var holder = AdapterDeviceTests.Create("lon://secret@panel/?sn=ab-12%2034"))
            {
                Assert.True(holder.Open(CancellationToken.None));
                Assert.Equal("TelvanorDevCloud: AB1234", holder.ChannelIdent);
                var frame = new byte[] { 0, 9, 8, 7 };
                Assert.True(holder.Write(frame));
                Assert.Equal(frame, holder.Read());
            }
        }

        [Fact]
        public void CloseEndsTheDeviceProxyOnTheCloud()
        {
            using (var holder = AdapterDeviceTests.Create("lon://secret@panel/?sn=AB1234"))
            {
                Assert.True(holder.Open(CancellationToken.None));
                holder.Close();
                // Close has to send a CLOSEPROXY for the serial to the relay, not only drop the
                // local connection.
                Assert.Contains("CLOSEPROXY AB1234", cloud.Commands);
            }
        }

        [Fact]
        public void TakesTheCloudWhenTheIpChannelFailsToOpen()
        {
            // This device's password differs from the URI's "secret", so the IP channel fails to
            // open and the holder moves on to the sn channel. The IP failure stays listed in
            // OpenErrors.
            using (var other = new AdapterDeviceEmulator("other password"))
            using (var holder = AdapterDeviceTests.Create($"lon://secret@panel/?ip=127.0.0.1:{other.Port}&sn=AB1234"))
            {
                Assert.True(holder.Open(CancellationToken.None));
                Assert.Equal("TelvanorDevCloud: AB1234", holder.ChannelIdent);
                Assert.Contains(holder.OpenErrors, e => e.FormatString == "@+OpenAdapter.InvalidPassword_IP");
                Assert.True(holder.Write(new byte[] { 0, 1 }));
                Assert.Equal(new byte[] { 0, 1 }, holder.Read());
            }
        }
    }
}
