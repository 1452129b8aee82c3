using System;
using Core;

namespace BaseAdapter.Exceptions
{
    /// <summary>
    /// A step of switching encryption failed, on the adapter or on the device at Address.
    /// </summary>
    public class ChangeEncryptionException : Exception
    {
        public ChangeEncryptionException()
        {
        }

        public ChangeEncryptionException(string message)
            : base(message)
        {
        }

        public ChangeEncryptionException(string message, IAddres address)
            : base(message)
        {
            Address = address;
        }

        public IAddres Address { get; }
    }
}
