// Stand-in for the LON bus adapter device (its Ethernet port): the device side of the AES chain
// that CryptoWebPort/CryptoUsb use on the client side.
using System;
using System.IO;
using System.Security.Cryptography;

namespace LonAdapterDevice
{
    /// <summary>
    /// AES-128-CBC без стандартного дополнения: сообщение дополняется 1-16 байтами, каждый равен длине
    /// дополнения. После каждого шифрования или расшифровки следующий IV = последний блок шифротекста
    /// XOR IV сессии; одна цепочка на оба направления.
    /// </summary>
    public class SessionCipher
    {
        private readonly Aes aes;
        private readonly byte[] sessionIv;

        public SessionCipher(byte[] serverRnd, byte[] clientRnd, byte[] passwordMd5)
        {
            using (var md5 = MD5.Create())
            {
                var key = md5.ComputeHash(Concat(new byte[] { (byte)'k', (byte)'e', (byte)'y' }, serverRnd, clientRnd, passwordMd5));
                sessionIv = md5.ComputeHash(Concat(new byte[] { (byte)'i', (byte)'v' }, serverRnd, clientRnd, passwordMd5));
                aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                aes.IV = sessionIv;
            }
        }

        public byte[] Encrypt(byte[] plain)
        {
            var pad = 16 - plain.Length % 16;
            var block = new byte[plain.Length + pad];
            Buffer.BlockCopy(plain, 0, block, 0, plain.Length);
            for (var i = plain.Length; i < block.Length; i++)
                block[i] = (byte)pad;

            byte[] cipher;
            using (var encryptor = aes.CreateEncryptor())
                cipher = encryptor.TransformFinalBlock(block, 0, block.Length);
            NextIv(cipher);
            return cipher;
        }

        /// <summary>Расшифровывает сообщение; null, если длина или дополнение неверны.</summary>
        public byte[] Decrypt(byte[] cipher)
        {
            if (cipher.Length == 0 || cipher.Length % 16 != 0)
                return null;

            byte[] block;
            using (var decryptor = aes.CreateDecryptor())
                block = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
            NextIv(cipher);

            var pad = block[block.Length - 1];
            if (pad < 1 || pad > 16)
                return null;

            var plain = new byte[block.Length - pad];
            Buffer.BlockCopy(block, 0, plain, 0, plain.Length);
            return plain;
        }

        /// <summary>MD5(srv ‖ cli ‖ md5 пароля), которым клиент подтверждает пароль.</summary>
        public static byte[] PasswordProof(byte[] serverRnd, byte[] clientRnd, byte[] passwordMd5)
        {
            using (var md5 = MD5.Create())
                return md5.ComputeHash(Concat(serverRnd, clientRnd, passwordMd5));
        }

        public static byte Xor(byte[] data, int count)
        {
            byte x = 0;
            for (var i = 0; i < count; i++)
                x ^= data[i];
            return x;
        }

        private void NextIv(byte[] cipher)
        {
            var iv = new byte[16];
            for (var i = 0; i < 16; i++)
                iv[i] = (byte)(cipher[cipher.Length - 16 + i] ^ sessionIv[i]);
            aes.IV = iv;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var ms = new MemoryStream();
            foreach (var part in parts)
                ms.Write(part, 0, part.Length);
            return ms.ToArray();
        }
    }
}
