/*
 * Builds a local address-table update whose six-byte command is a direct copy of data. An index
 * outside 0–7 returns before that copy, so command stays all zero and does not even hold the
 * index.
 */
using System;
using BaseLonPackets.Structs;
using Core;
using Core.Programmers;

namespace BaseLonPackets.Packets
{
    public sealed class UpdateAddressDirect : UpdateAddressBase
    {
        public UpdateAddressDirect(IAddres address, byte index, bool isKsg, bool authMode)
          : base(address, index, CommandType.UpdateAddress, authMode)
        {
            command = new byte[6];
            DataMapTable prog = GetMap(address, index, isKsg);
            if (prog == null)
                return;
            var map = ((DataMap)prog).GetMap();
            Array.Copy(map, 0, data, 1, map.Length);
            Array.Copy(data, 0, command, 0, data.Length);
        }
    }
}
