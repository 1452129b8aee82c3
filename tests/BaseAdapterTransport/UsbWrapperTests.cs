/*
 * Checks UsbWrapper's conversion in both directions over a Loop channel. Loop records the last
 * buffer written and returns a preset buffer on Read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BaseAdapterTransport.Core.Transport;
using BaseAdapterTransport.Core.Transport.Impl;
using Core.SApi;
using Xunit;

namespace Tests.BaseAdapterTransport
{
    // 002's UsbWrapper: a HID report (byte 0 = report id) becomes a stream frame with a trailing XOR.
    public class UsbWrapperTests
    {
        /// <summary>
        /// Always reports open. Opened is never raised, and the async methods complete
        /// synchronously.
        /// </summary>
        private class Loop : ITransportChannel
        {
            public byte[] Written;
            public byte[] ToRead;
            public event EventHandler Opened;
            public string ChannelIdent => "loop";
            public bool IsOpen => true;
            public ICollection<ErrorDescription> OpenErrors { get; } = new List<ErrorDescription>();
            public bool Open(CancellationToken cancel) => true;
            public void Close() { }
            public bool Write(byte[] buffer, int timeout = 0) { Written = buffer; return true; }
            public byte[] Read(int timeout = 0) => ToRead;
            public void CancelIo() { }
            public Task<bool> WriteAsync(byte[] buffer, CancellationToken token) => Task.FromResult(Write(buffer));
            public Task<byte[]> ReadAsync(CancellationToken token) => Task.FromResult(ToRead);
            public void Dispose() { }
        }

        [Theory]
        [InlineData(new byte[] { 1, 2, 3 }, new byte[] { 0, 1, 2 })]
        [InlineData(new byte[] { 1, 2, 4 }, null)]
        public void FramesReportsWithXor(byte[] received, byte[] expected)
        {
            var loop = new Loop { ToRead = received };
            var wrapper = new UsbWrapper(loop);

            // Writing {0, 0x11, 0x22} drops report id 0 and appends 0x11 ^ 0x22 = 0x33, giving
            // {0x11, 0x22, 0x33}.
            Assert.True(wrapper.Write(new byte[] { 0, 0x11, 0x22 }));
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, loop.Written);
            // For {1, 2, 3}, 1 ^ 2 = 3 matches the last byte, so that byte is removed and report
            // id 0 is put in front, giving {0, 1, 2}. For {1, 2, 4} the check fails and Read
            // returns null.
            Assert.Equal(expected, wrapper.Read());
        }
    }
}
