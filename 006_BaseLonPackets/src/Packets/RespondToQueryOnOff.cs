/*
 * Builds a command that turns a node's respond-to-query mode on or off with a one-byte payload of
 * 1 or 0, and has no reply check. With Neuron ID addressing it uses unacknowledged-repeated
 * service when switching on and request when switching off; with subnet/node addressing it always
 * uses acknowledged service.
 */
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Включения режима ответов на запрос.
    /// </summary>
    public class RespondToQueryOnOff : BaseCommand
    {
        public RespondToQueryOnOff(IAddres addres, bool on, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            messageCode = MessageCode.NM_respond_to_query_id;

            data = new byte[1];

            if (on)
                data[0] = 1;
            else
                data[0] = 0;

            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                if (on)
                    typeService = ServiceType.UNACKD_RPT;
                else typeService = ServiceType.REQUEST;
                command = new byte[data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                typeService = ServiceType.ACKN;
                command = new byte[data.Length + 4];
            }
        }
    }
}
