using System;
using Core;
using Core.Programmers;
using BaseLonPackets.Structs;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Updates address-table entry 0 or 1 only. Any non-zero index is treated as entry 1.
    /// </summary>
    public sealed class UpdateAddressByIndex : UpdateAddressLon
    {
        /// <summary>
        /// Посылка любому NID запроса на обновление адресной таблице устройства.
        /// </summary>
        /// <param name="destinationAddress">Адрес получателя</param>
        /// <param name="index">Номер устройства, информацию о котором требуется обновить. Должен быть 0 или 1.</param>
        /// <param name="authMode">Признак режима программирования</param>
        public UpdateAddressByIndex(IAddres destinationAddress, byte index, bool authMode) : base(destinationAddress, index,  CommandType.SendPacket, authMode)
        {
            var prog = (DataMap)GetMap(destinationAddress, index, false);
            byte[] map = prog.GetMap();
            // The map is placed after the index byte in data. It must fit in the remaining five
            // bytes.
            Array.Copy(map, 0, data, 1, map.Length);
        }

        protected override DataMapTable GetMap(IAddres address, byte index, bool isKsg)
        {
            if (index == 0)
                return GetNiBroadcast();
            else
                return GeNiSubnetNodeIndex1(address);
        }
    }
}
