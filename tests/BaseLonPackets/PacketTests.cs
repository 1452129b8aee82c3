/*
 * Pins down the byte frames the LON packet classes build with GetData and whether each accepts a
 * given reply through IsReply. It also covers how Message, PacketUtils and AdapterMemoryOperations
 * pull data, addresses and offsets out of replies. Packets maps a case name to a factory, so every
 * case gets a newly built command. Expected frames are compared as spaced hex strings made by Hex,
 * and replies are written the same way and turned into bytes by Bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseAdapter.Address;
using BaseLonPackets;
using BaseLonPackets.Packets;
using Core;
using Core.Commands.Adapters;
using Xunit;

namespace Tests.BaseLonPackets
{
    // 006_BaseLonPackets: the frames the packets hand to the port ([CommandType][command]), their
    // reply checks, and the reply parsing.
    public class PacketTests
    {
        /// <summary>
        /// Six bytes long. These bytes appear unchanged in the by-NID frames, after the two bytes
        /// following the command code.
        /// </summary>
        private static readonly byte[] Nid = { 0x05, 0x01, 0x02, 0x03, 0x04, 0x05 };
        private static readonly byte[] Key = { 1, 2, 3, 4, 5, 6 };

        /// <summary>
        /// Domain 0x21, subnet 5, node 7. The frames carry subnet and node as "05 07".
        /// </summary>
        private static IAddres Node() => new ComAddress(new byte[] { 0x21 }, 1, 5, 7);

        private static IAddres ByNid()
        {
            var address = new ComAddress(new byte[] { 0x21 }, 1, 5, 0);
            address.SetNID(Nid);
            return address;
        }

        /// <summary>
        /// BitConverter joins bytes with dashes ("12-34"), and the Replace turns that into the "12
        /// 34" form the cases use.
        /// </summary>
        private static string Hex(byte[] data) => BitConverter.ToString(data).Replace("-", " ");

        /// <summary>
        /// The inverse of Hex: splits on spaces, skips empty pieces and parses each piece as a hex
        /// byte.
        /// </summary>
        private static byte[] Bytes(string hex) =>
            hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();

        /// <summary>
        /// Holds factories rather than instances, so no state left by one case's GetData call can
        /// reach another case.
        /// </summary>
        private static readonly Dictionary<string, Func<BaseCommand>> Packets = new Dictionary<string, Func<BaseCommand>>
        {
            ["local Read"] = () => new Read(200, 0x1234, MemType.MainIntRAM),
            ["local Read 2"] = () => new Read(2, 0, MemType.AdapterRAM),
            ["local ReadKey"] = () => new ReadKey(),
            ["local ReadNid"] = () => new ReadNid(),
            ["local Reset"] = () => new Reset(),
            ["local QueryDomain 1"] = () => new QueryDomain(1),
            ["local UpdateDomain 1 key"] = () => new UpdateDomain(1, Node(), Key),
            ["local UpdateDomain 0"] = () => new UpdateDomain(0, Node(), null),
            ["local WriteKey"] = () => new WriteKey(new byte[] { 0xAA, 0xBB }),
            ["local ClearStatus"] = () => new ClearStatus(),
            ["Read ExtRAM"] = () => new Read(Node(), 16, 0x012345, MemType.MainExtRAM, false),
            ["Read RfExtROM auth"] = () => new Read(Node(), 2, 0x10, MemType.RfExtROM, true),
            ["Write"] = () => new Write(Node(), new byte[] { 0xAA, 0xBB }, 2, 0x0102, MemType.MainIntRAM, false),
            ["Reset by NID"] = () => new Reset(ByNid(), false),
            ["Wink"] = () => new Wink(Node(), false),
            ["QueryConfigData byte"] = () => new QueryConfigData(Node(), 24, false),
            ["QueryToSelected by NID"] = () => new QueryToSelected(ByNid(), false),
            ["RespondToQuery on by NID"] = () => new RespondToQueryOnOff(ByNid(), true, false),
            ["SetNodeMode 3"] = () => new SetNodeMode(Node(), 3, 1, false),
            ["UpdateDomain network"] = () => new UpdateDomain(Node(), 1, Node(), Key),
            ["WriteKey network"] = () => new WriteKey(Node(), new byte[] { 0x11 }),
            ["UpdateAddress 0"] = () => new UpdateAddress(Node(), 0, false, false),
            ["UpdateAddress 1"] = () => new UpdateAddress(Node(), 1, false, false),
            ["UpdateAddress 2 KSG"] = () => new UpdateAddress(Node(), 2, true, false),
            ["UpdateAddress 3"] = () => new UpdateAddress(Node(), 3, false, false),
            ["SetCommand ACKN"] = () => new SetCommand(Node(), 0x25, new byte[] { 1 }, false),
            ["SetCommand group"] = () => new SetCommand(Node(), 3, new byte[] { 1 }, false),
            ["LeaveDomain"] = () => new LeaveDomain(Node(), 1, false),
            ["ChecksumRecalculate"] = () => new ChecksumRecalculate(Node(), 1),
            ["MemSet"] = () => new MemSet(Node(), 0x0102, 3, 0xFF, false),
            ["Tunnel Read"] = () => new TunnelSetCommand(Node(), Node(), Node(),
                new Read(Node(), 2, 0x10, MemType.MainIntRAM, false), false),
        };

        /// <summary>
        /// Traced from the cases below, network Read frames end with a three-byte address and then
        /// the count minus one. Read ExtRAM at 0x012345 for 16 bytes ends "21 23 45 0F", with
        /// 0x200000 added for MainExtRAM. Read RfExtROM at 0x10 for 2 bytes ends "E0 00 10 01". In
        /// UpdateDomain the domain id is padded to six bytes, then comes the subnet, then 0x80 |
        /// node (node 7 gives 87). A null key is sent as six FF bytes.
        /// </summary>
        [Theory]
        [InlineData("local Read", "01 12 34 48")]
        [InlineData("local ReadKey", "01 4F E0 20")]
        [InlineData("local ReadNid", "01 F0 00 15")]
        [InlineData("local Reset", "05 01 1A 03")]
        [InlineData("local QueryDomain 1", "11 80")]
        [InlineData("local UpdateDomain 1 key", "10 21 00 00 00 00 00 05 87 81 01 02 03 04 05 06")]
        [InlineData("local UpdateDomain 0", "10 21 00 00 00 00 00 05 87 01 FF FF FF FF FF FF")]
        [InlineData("local WriteKey", "02 4F E0 AA BB")]
        [InlineData("local ClearStatus", "15")]
        [InlineData("Read ExtRAM", "03 09 03 05 07 21 23 45 0F")]
        [InlineData("Read RfExtROM auth", "03 09 83 05 07 E0 00 10 01")]
        [InlineData("Write", "03 0A 03 05 07 00 01 02 AA BB")]
        [InlineData("Reset by NID", "03 08 1B 00 05 01 02 03 04 05 00")]
        [InlineData("Wink", "03 0D 02 05 07")]
        [InlineData("QueryConfigData byte", "03 6D 03 05 07 02 00 18 01")]
        [InlineData("QueryToSelected by NID", "03 61 1B 00 05 01 02 03 04 05 01")]
        [InlineData("RespondToQuery on by NID", "03 62 19 00 05 01 02 03 04 05 01")]
        [InlineData("SetNodeMode 3", "03 6C 03 05 07 03 01")]
        [InlineData("UpdateDomain network", "03 63 83 05 07 01 21 00 00 00 00 00 05 87 01 01 02 03 04 05 06")]
        [InlineData("WriteKey network", "03 6E 03 05 07 00 4F E0 01 00 11")]
        [InlineData("UpdateAddress 0", "03 66 03 05 07 00 03 08 53 09 00")]
        [InlineData("UpdateAddress 1", "03 66 03 05 07 01 01 01 53 09 05")]
        [InlineData("UpdateAddress 2 KSG", "03 66 03 05 07 02 81 00 52 15 05")]
        [InlineData("UpdateAddress 3", "03 66 03 05 07 03 00 00 53 09 00")]
        [InlineData("SetCommand ACKN", "03 25 00 05 07 01")]
        [InlineData("SetCommand group", "03 03 13 05 80 01")]
        [InlineData("LeaveDomain", "03 64 03 05 07 01")]
        [InlineData("ChecksumRecalculate", "03 6F 03 05 07 01")]
        [InlineData("MemSet", "03 2E 03 05 07 00 01 02 00 03 FF")]
        [InlineData("Tunnel Read", "03 1F 03 05 07 05 07 09 00 00 10 01")]
        public void PacketFrame(string packet, string frame)
        {
            // Compares the whole frame, so any added, missing or moved byte fails. MemSet, for
            // example, lays out address 0x0102 in three bytes, count 3 in two bytes and the fill
            // value FF last.
            Assert.Equal(frame, Hex(Packets[packet]().GetData()));
        }

        /// <summary>
        /// Replies that echo the request are accepted. Each rejected case changes one thing: a
        /// leading 00 instead of 80, a different count, address, node or trailing byte, or a frame
        /// cut short. For the network management packets the accepted code is the request code less
        /// 0x40 (SetNodeMode 6C gives 2C, UpdateAddress 66 gives 26), while less 0x60 (0C, 06, 04)
        /// is refused. A local ReadNid reply must be 21 bytes, and two bytes are refused.
        /// </summary>
        [Theory]
        [InlineData("Read ExtRAM", "80 09 00 05 07 21 23 45 0F 00", true)]
        [InlineData("Read ExtRAM", "80 09 00 05 07 21 23 45 0E 00", false)]
        [InlineData("Read ExtRAM", "00 09 00 05 07 21 23 45 0F 00", false)]
        [InlineData("Read ExtRAM", "10", false)]
        [InlineData("Write", "80 0A 00 05 07 00 01 02 00", true)]
        [InlineData("Write", "80 0A 00 05 07 00 01 02 01", false)]
        [InlineData("Write", "80 0A 00 05 07 00 01 03 00", false)]
        [InlineData("QueryToSelected by NID", "80 21 00 05 00 05 01 02 03 04 05", true)]
        [InlineData("QueryToSelected by NID", "80 21 00 05 00 05 01 02 03 04 06", false)]
        [InlineData("SetNodeMode 3", "80 0C", false)]
        [InlineData("SetNodeMode 3", "80 2C", true)]
        [InlineData("UpdateAddress 1", "80 26 00 05 07", true)]
        [InlineData("UpdateAddress 1", "80 06 00 05 07", false)]
        [InlineData("LeaveDomain", "80 24 00 05 07", true)]
        [InlineData("LeaveDomain", "80 04 00 05 07", false)]
        [InlineData("local ReadNid", "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00", true)]
        [InlineData("local ReadNid", "00 00", false)]
        [InlineData("Tunnel Read", "80 09 00 05 07 00 00 10 01 AA BB", true)]
        [InlineData("Tunnel Read", "80 09 00 05 08 00 00 10 01 AA BB", false)]
        [InlineData("Tunnel Read", "80 09 00 05 07 00 00 10 00 AA", false)]
        [InlineData("Tunnel Read", "80 09 00", false)]
        [InlineData("SetCommand ACKN", "81", false)]
        [InlineData("UpdateDomain network", "80", false)]
        [InlineData("Reset by NID", "80", false)]
        [InlineData("SetNodeMode 3", "80", false)]
        [InlineData("local Read", "80 09 00 05 07 12 34 47", false)]
        [InlineData("local Read 2", "57 03", true)]
        public void ReplyCheck(string packet, string reply, bool accepted)
        {
            var command = Packets[packet]();
            // The returned frame is discarded; only the call is needed before IsReply.
            command.GetData();
            Assert.Equal(accepted, ((IRequest)command).IsReply(Bytes(reply)));
        }

        [Fact]
        public void TunnelAcceptsTheNetworkManagementAnswerOfItsInnerPacket()
        {
            // The inner packet is a network QueryDomain, so the tunnel accepts code 2A and refuses
            // 0A. This is the same pattern as the direct network management replies.
            var tunnel = new TunnelSetCommand(Node(), Node(), Node(), new QueryDomain(Node(), 0, false), false);
            tunnel.GetData();
            Assert.True(tunnel.IsReply(Bytes("80 2A 00 05 07")));
            Assert.False(tunnel.IsReply(Bytes("80 0A 00 05 07")));
        }

        [Fact]
        public void QueryConfigDataGivesTheRequestedBytes()
        {
            // 0x19 gives 25 config bytes holding the values 1 to 25.
            var config = Enumerable.Range(1, 0x19).Select(i => (byte)i).ToArray();
            var query = new QueryConfigData(Node(), false);
            // Five header bytes (80 2D 00 05 07) come before the data. GetReplyData strips them
            // and returns only the 25 bytes.
            var reply = Bytes("80 2D 00 05 07").Concat(config).ToArray();

            Assert.True(query.IsReply(reply));
            Assert.Equal(config, query.GetReplyData(reply));
            // The form built without an address takes the data bare and returns all of it.
            Assert.Equal(config, new QueryConfigData().GetReplyData(config));
        }

        [Theory]
        [InlineData("83 2A 00 05 07 AA BB", "AA BB", 5, 7, AddresType.SubnetNode, ServiceType.REQUEST)]
        [InlineData("80 09 18 01 02 00 00 00 01 11 22", "11 22", 0, 0, AddresType.NeuronID, ServiceType.ACKN)]
        [InlineData("82 0D 10 01 02", "", 0, 0, AddresType.BroadcastGroup, ServiceType.UNACKD)]
        public void MessageParsesReplyFrame(string frame, string data, int subnet, int node, AddresType form, ServiceType service)
        {
            var message = new Message(Bytes(frame));
            // Hex of a null array would throw, so the third case's empty string means Data is an
            // empty array there, not null.
            Assert.Equal(data, Hex(message.Data));
            Assert.Equal(form, message.TypeAddres);
            Assert.Equal(service, message.TypeService);
            Assert.Equal(subnet, message.Address.SegmentAddres);
            Assert.Equal(node, message.Address.NodeAddres);
        }

        [Theory]
        [InlineData("80 09 00 05 07 00 00 10 05 AA")]
        [InlineData("00 2A 00 05 07 AA")]
        [InlineData("10")]
        public void MessageWithoutDataForShortOrFailedFrames(string frame)
        {
            // A read reply whose count byte 05 is followed by a single data byte gives null Data.
            // So do a frame starting with 00 and a one-byte frame.
            Assert.Null(new Message(Bytes(frame)).Data);
        }

        [Fact]
        public void NidAndPidFromIdentityBlock()
        {
            // A 21-byte identity block holding the values 1 to 21.
            var block = Enumerable.Range(1, 21).Select(i => (byte)i).ToArray();
            var frame = Bytes("80 09 00 05 07 01 F0 00 14").Concat(block).ToArray();

            // The block's first six bytes become the NID (01 to 06) and its last eight the PID (0E
            // to 15).
            var address = PacketUtils.GetNidFromLonReplyArray(frame);

            Assert.Equal("01 02 03 04 05 06", Hex(address.GetNID()));
            Assert.Equal("0E 0F 10 11 12 13 14 15", Hex(address.GetPID()));
            // A block one byte short gives null, not a partial address.
            Assert.Null(PacketUtils.GetNidFromReplyData(block.Take(20).ToArray()));
        }

        [Fact]
        public void MemoryOperationMapping()
        {
            Assert.Equal(MemType.RfExtROM, AdapterMemoryOperations.RfExtROM.ToMemType());
            // RfExtROM places offset 0x10 at 0xE00010, the "E0 00 10" seen in the Read RfExtROM
            // auth frame.
            Assert.Equal(0xE00010, AdapterMemoryOperations.RfExtROM.ToHardwareOffset(0x10));
        }

        [Fact]
        public void AdapterMemoryHasNoHardwareOffset()
        {
            Assert.Equal(MemType.MainMCU, AdapterMemoryOperations.MainMCU.ToMemType());
            // AdapterRAM and MainMCU map to a memory type but have no hardware offset. Asking for
            // one throws KeyNotFoundException instead of returning a value.
            Assert.Throws<KeyNotFoundException>(() => AdapterMemoryOperations.AdapterRAM.ToHardwareOffset(0));
            Assert.Throws<KeyNotFoundException>(() => AdapterMemoryOperations.MainMCU.ToHardwareOffset(0));
        }
    }
}
