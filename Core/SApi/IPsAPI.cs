using System;
using System.Collections.Generic;

namespace Core.SApi
{
    /// <summary>
    /// The port an adapter talks through. Frames are the packets' GetData() bytes; replies come
    /// back without the transport's framing.
    /// </summary>
    public interface IPsAPI
    {
        bool Open();

        bool IsOpen { get; }

        void Close();

        IntPtr HPort { get; }

        bool EncryptionMode { get; }

        ICollection<ErrorDescription> OpenErrors { get; }

        /// <summary>Reads size bytes of the adapter's own RAM at offset.</summary>
        byte[] ReadRAM(int offset, int size, byte type);

        /// <summary>Sends a frame and returns its reply, or null.</summary>
        byte[] SendQueryAndGetReply(byte[] array);

        /// <summary>Queues a frame and waits for its reply, or null.</summary>
        byte[] ReadFromRS(byte[] array);

        bool Write(byte[] array);

        bool Write(byte[] array, int timeout);

        /// <summary>The next frame that arrived from the bus, or null.</summary>
        byte[] Read();

        /// <summary>Drops the frames that arrived from the bus and were not read.</summary>
        void ClearBuff();

        /// <summary>The next service-pin frame that arrived from the bus, or null.</summary>
        byte[] ReadNID();
    }
}
