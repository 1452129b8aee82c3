// The S2 key derivation is not in the files: it must match the devices' firmware, which is not
// available. This one (SHA-256 of the key) only gives the 32 bytes the callers need, the same for
// the same key, so that the adapter and the device stand-in agree.
using System.Security.Cryptography;

namespace BaseAdapter.Crypto
{
    public static class KeyGenerator
    {
        /// <summary>
        /// The 32-byte S2 key that the adapter keeps at RAM 0x4FE0 for a domain key.
        /// </summary>
        public static byte[] CreateS2Key(byte[] key)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(key);
            }
        }
    }
}
