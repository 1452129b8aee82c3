/*
 * Common base for address-table updates: it fixes the message code, the request service and a
 * six-byte payload that starts with the table index, and builds the table entry for that index.
 * Subclasses call GetMap in their constructors and copy the entry bytes into data from byte 1.
 * IsReply accepts replies with the success bit set and code 38.
 */
using System;
using BaseLonPackets.Structs;
using Core;
using Core.Commands.Adapters;
using Core.Programmers;

namespace BaseLonPackets.Packets
{
    public abstract class UpdateAddressBase : BaseServiceCommand, IRequest
    {
        protected UpdateAddressBase(IAddres addres, byte index, CommandType type, bool authMode) : base(addres, type, authMode)
        {
            messageCode = MessageCode.NM_update_address;
            typeService = ServiceType.REQUEST;
             // Byte 0 is the index and bytes 1–5 receive the entry, so an entry may be at most
             // five bytes long.
             data = new byte[6];
            data[0] = index;
        }

        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length < 2)
                return false;

            if (((reply[0] & 0x80) == 0) || (reply[1] != 38))
                return false;

            return true;
        }

        protected DataMapTable GetNiBroadcast()
        {
            // Broadcast entry with fixed domain, timer and retry values and subnet 0.
            var map = new SendBcast
            {
                Type = 3,
                Domain = 0,
                Rsvd0 = 0,
                Backlog = 8,
                Rpt_timer = 5,
                Retry = 3,
                Rsvd1 = 0,
                Tx_timer = 9,
                Subnet = 0
            };
            return map;
        }

        protected DataMapTable GeNiSubnetNodeIndex1(IAddres address)
        {
            // Subnet/node entry that points at node 1 in the target's own subnet.
            var map = new SendSnode
            {
                Type = 1,
                Domain = 0,
                Rpt_timer = 5,
                Retry = 3,
                Rsvd0 = 0,
                Tx_timer = 9,
                Subnet = address.SegmentAddres,
                Node = 1
            };
            return map;
        }

        DataMapTable GeNiSubnetNodeIndex2(bool isKsg, IAddres address)
        {
            // Without the isKsg flag, index 2 gets the unassigned entry; with it, index 2 gets a
            // group entry of size 1 whose group number is the target's segment address.
            if (!isKsg)
                return GetNiUnassigned();

            var map = new SendGroup
            {
                Type = 1,
                GrSize = 1,
                Domain = 0,
                Member = 0,
                Group = address.SegmentAddres,
                Retry = 2,
                Rpt_timer = 5,
                Rcv_timer = 1,
                Tx_timer = 5,
            };
            return map;
        }

        DataMapTable GetNiUnassigned()
        {
            // Type 0 entry with subnet and node both 0, used for every slot that carries no
            // destination.
            var map = new SendSnode
            {
                Type = 0,
                Domain = 0,
                Rpt_timer = 5,
                Retry = 3,
                Rsvd0 = 0,
                Tx_timer = 9,
                Subnet = 0,
                Node = 0
            };
            return map;
        }

        protected virtual DataMapTable GetMap(IAddres address, byte index, bool isKsg)
        {
            // Index 0 gives broadcast, 1 subnet/node, 2 depends on isKsg, 3–7 unassigned, and
            // anything else null, which callers treat as no entry; UpdateAddressByIndex overrides
            // this to handle only 0 and 1.
            switch (index)
            {
                case 0:
                    return GetNiBroadcast();
                case 1:
                    return GeNiSubnetNodeIndex1(address);
                case 2:
                    return GeNiSubnetNodeIndex2(isKsg, address);
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    return GetNiUnassigned();
                default:
                    return null;
            }
        }
    }
}
