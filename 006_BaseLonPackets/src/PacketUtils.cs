/*
 * Extracts a node ID and a program ID from a 21-byte reply payload: bytes 0–5 become the NID and
 * bytes 13–20 the program ID. GetNidFromLonReplyArray first strips a full frame through Message.
 * Any other length gives null.
 */
using System;
using BaseAdapter.Address;
using Core;
using Core.Utils;
using Core.Adapters;

namespace BaseLonPackets
{
	public static class PacketUtils
	{
        private const int nidPacketLength = 21;

        public static IAddres GetNidFromLonReplyArray(byte[] reply)
        {
            var data = new Message(reply).Data;

            if (null == data || data.Length != nidPacketLength)
            {
                return null;
            }

            return GetNidFromReplyData(data);
        }

        public static IAddres GetNidFromReplyData(byte[] data)
        {
            if (data == null || data.Length != nidPacketLength)
            {
                return null;
            }

            var nid = new byte[6];
            Array.Copy(data, nid, nid.Length);

            var programID = new byte[8];
            Array.Copy(data, 13, programID, 0, programID.Length);

            var result = new ComAddress();
            result.SetNID(nid);
            result.SetPID(programID);

            return result;
        }
    }
}
