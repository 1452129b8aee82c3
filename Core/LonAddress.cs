using System;

namespace Core
{
    /// <summary>
    /// An address read from a LON domain table record: domain id, length, subnet, node and the
    /// domain key.
    /// </summary>
    public class LonAddress : IAddres
    {
        public LonAddress(byte[] domain, int length, int subnet, int node, byte[] domainKey)
        {
            Array.Copy(domain, domenID, Math.Min(domain.Length, 6));
            domenLenght = length;
            shortDomenAddres = domenID[0];
            segmentAddres = (byte)subnet;
            nodeAddres = (byte)node;
            key = new byte[6];
            Array.Copy(domainKey, key, Math.Min(domainKey.Length, 6));
        }

        public override string Type()
        {
            return "Lon";
        }
    }
}
