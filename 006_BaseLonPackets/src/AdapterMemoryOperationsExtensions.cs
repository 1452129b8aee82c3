/*
 * Maps adapter memory operations onto two forms: the packet memory type used when building read
 * and write packets, and a hardware address made by OR-ing flag bits into a caller's offset. Both
 * mappings use the same enum. Only the packet mapping covers AdapterRAM and MainMCU; the offset
 * table holds just the eight main and RF memories.
 */
using System;
using System.Collections.Generic;
using Core;

namespace BaseLonPackets
{
    public static class AdapterMemoryOperationsExtensions
    {
        /// <summary>
        /// RAM and INT are zero and add no bits, so a main internal RAM offset passes through
        /// unchanged.
        /// </summary>
        private const int RAM = 0;
        /// <summary>
        /// ROM, EXT and RF each use a separate bit, so any combination can be OR-ed together
        /// without overlap.
        /// </summary>
        private const int ROM = 0x00800000;

        private const int INT = 0;
        private const int EXT = 0x00200000;
        private const int RF  = 0x00400000;

        public static Packets.MemType ToMemType( this AdapterMemoryOperations adapterMemoryOperation )
        {
            switch( adapterMemoryOperation )
            {
                case AdapterMemoryOperations.MainIntRAM:
                    return Packets.MemType.MainIntRAM;
                case AdapterMemoryOperations.MainIntROM:
                    return Packets.MemType.MainIntROM;
                case AdapterMemoryOperations.MainExtRAM:
                    return Packets.MemType.MainExtRAM;
                case AdapterMemoryOperations.MainExtROM:
                    return Packets.MemType.MainExtROM;
                case AdapterMemoryOperations.RfIntRAM:
                    return Packets.MemType.RfIntRAM;
                case AdapterMemoryOperations.RfIntROM:
                    return Packets.MemType.RfIntROM;
                case AdapterMemoryOperations.RfExtRAM:
                    return Packets.MemType.RfExtRAM;
                case AdapterMemoryOperations.RfExtROM:
                    return Packets.MemType.RfExtROM;
                case AdapterMemoryOperations.AdapterRAM:
                    return Packets.MemType.AdapterRAM;
                case AdapterMemoryOperations.MainMCU:
                    return Packets.MemType.MainMCU;
                default:
                    // Any value not listed above ends up here, including integers cast to the
                    // enum.
                    throw new ArgumentOutOfRangeException( "adapterMemoryOperation", adapterMemoryOperation, null );
            }
        }

        private static IDictionary<AdapterMemoryOperations, int> MemoryOffset { get; } = new Dictionary<AdapterMemoryOperations, int>
        {
            { AdapterMemoryOperations.MainIntRAM, RAM | INT },
            { AdapterMemoryOperations.MainIntROM, ROM | INT },
            { AdapterMemoryOperations.MainExtRAM, RAM | EXT },
            { AdapterMemoryOperations.MainExtROM, ROM | EXT },
            { AdapterMemoryOperations.RfIntRAM, RAM | RF  },
            { AdapterMemoryOperations.RfIntROM, ROM | RF  },
            { AdapterMemoryOperations.RfExtRAM, RAM | EXT | RF },
            { AdapterMemoryOperations.RfExtROM, ROM | EXT | RF }
        };

        /// <summary>
        /// Example: offset 0x10 with RfExtROM gives 0x10 | 0x00800000 | 0x00200000 | 0x00400000 =
        /// 0x00E00010. Offset bits at or above 0x00200000 would merge with the flag bits.
        /// AdapterRAM and MainMCU have no table entry, so the dictionary indexer throws
        /// KeyNotFoundException for them.
        /// </summary>
        public static int ToHardwareOffset( this AdapterMemoryOperations adapterMemoryOperation, int offset )
        {
            return offset | MemoryOffset[adapterMemoryOperation];
        }
    }
}
