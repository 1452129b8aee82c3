/*
 * Builds an addressed address-table update: the Lon base picks the header, and GetMap's entry for
 * index fills data after the index byte. The entry must fit in those five bytes, and an index
 * outside 0–7 leaves them zero.
 */
using System;
using BaseLonPackets.Structs;
using Core;
using Core.Programmers;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Посылка любому NID запроса на обновление адресной таблице устройства.
    /// </summary>
    public sealed class UpdateAddress : UpdateAddressLon
    {
        public UpdateAddress(IAddres address, byte index, bool isKsg, bool authMode)
            : base(address, index, CommandType.SendPacket, authMode)
        {
            DataMapTable prog = GetMap(address, index, isKsg);
            if (prog == null)
                return;
            var map = ((DataMap)prog).GetMap();
            Array.Copy(map, 0, data, 1, map.Length);
        }
    }
}
