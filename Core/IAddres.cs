using System;
using System.Linq;

namespace Core
{
    /// <summary>
    /// A device or adapter address on the LON bus: domain, subnet, node, and the device's own
    /// identity (NID, program ID) and crypto key. An abstract class, because the address kinds
    /// write its fields directly.
    /// </summary>
    public abstract class IAddres
    {
        protected byte[] domenID = new byte[6];
        protected int domenLenght;
        protected byte shortDomenAddres;
        protected byte segmentAddres;
        protected byte nodeAddres;
        protected byte[] key;

        private byte[] nid;
        // Never null: WriteKey reads pid[0] and pid[5] without a check.
        private byte[] pid = new byte[8];
        private byte[] cryptoKey;

        public byte[] DomenID => domenID;

        public int DomenLenght
        {
            get => domenLenght;
            set => domenLenght = value;
        }

        public byte ShortDomenAddres => shortDomenAddres;

        public byte SegmentAddres
        {
            get => segmentAddres;
            set => segmentAddres = value;
        }

        public byte NodeAddres
        {
            get => nodeAddres;
            set => nodeAddres = value;
        }

        /// <summary>
        /// The domain key as the domain table holds it (six bytes); null when unknown.
        /// </summary>
        public byte[] Key => key;

        public byte[] Nid => nid;

        public abstract string Type();

        public void SetNID(byte[] value)
        {
            nid = value;
        }

        public byte[] GetNID()
        {
            return nid;
        }

        public void SetPID(byte[] value)
        {
            pid = value ?? new byte[8];
        }

        public byte[] GetPID()
        {
            return pid;
        }

        /// <summary>
        /// The key the device is reached with; null means no encryption.
        /// </summary>
        public void SetCryptoKey(byte[] value)
        {
            cryptoKey = value;
        }

        public byte[] GetCryptoKey()
        {
            return cryptoKey;
        }

        /// <summary>
        /// Same domain (as far as its length), subnet and node.
        /// </summary>
        public bool IsEqual(IAddres other)
        {
            if (other == null || other.DomenLenght != DomenLenght)
                return false;
            var len = Math.Min(DomenLenght, 6);
            return DomenID.Take(len).SequenceEqual(other.DomenID.Take(len)) &&
                   other.SegmentAddres == SegmentAddres &&
                   other.NodeAddres == NodeAddres;
        }

        public override string ToString()
        {
            var domain = BitConverter.ToString(DomenID, 0, Math.Min(Math.Max(DomenLenght, 0), 6));
            var text = $"{Type()} [{domain}]/{DomenLenght} {SegmentAddres}.{NodeAddres}";
            if (nid != null)
                text += " NID " + BitConverter.ToString(nid);
            return text;
        }
    }
}
