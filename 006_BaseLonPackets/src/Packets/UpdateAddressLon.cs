/*
 * Adds network addressing to address-table updates. The base constructor has already created the
 * six-byte data, so command becomes 15 bytes for Neuron ID or 10 for subnet/node.
 */
using Core;

namespace BaseLonPackets.Packets
{
    public abstract class UpdateAddressLon : UpdateAddressBase
    {
        protected UpdateAddressLon(IAddres address, byte index, CommandType type, bool authMode) :
            base(address, index, type, authMode)
        {
            if (address.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[data.Length + 4];
            }
        }
    }
}
