/*
 * Builds an unacknowledged wink command with no payload, 9 bytes for Neuron ID addressing or 4 for
 * subnet/node, with no IsReply of its own.
 */
using Core;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Мигание выбранного устройства.
    /// </summary>
    public class Wink : BaseCommand
    {
        public Wink(IAddres addres, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.UNACKD;
            messageCode = MessageCode.Wink;
            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[4];
            }
        }
    }
}
