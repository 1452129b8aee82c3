// Stand-in for the LON bus adapter device (its Ethernet port): one client connection.
using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace LonAdapterDevice
{
    /// <summary>
    /// Соединение клиента с устройством: авторизация ("webi" или USB-схема), затем обмен кадрами
    /// по шифрованной цепочке.
    /// </summary>
    public class DeviceSession
    {
        private readonly object sendLock = new object();
        private readonly TcpClient client;
        private readonly byte[] passwordMd5;
        private byte[] serverRnd;
        private byte[] clientRnd;
        private SessionCipher cipher;

        internal DeviceSession(TcpClient client, byte[] passwordMd5)
        {
            this.client = client;
            this.passwordMd5 = passwordMd5;
        }

        /// <summary>Сессия по USB-схеме (кадры с XOR в последнем байте), иначе "webi".</summary>
        public bool UsbScheme { get; private set; }

        /// <summary>Авторизация пройдена, идет обмен кадрами.</summary>
        private bool Authorized { get; set; }

        /// <summary>
        /// Отправляет кадр клиенту: на USB-схеме добавляется XOR, затем кадр шифруется.
        /// Можно вызывать из любого потока (например, для кадров, которые устройство шлет само).
        /// </summary>
        public void Send(byte[] frame)
        {
            if (UsbScheme)
            {
                var withXor = new byte[frame.Length + 1];
                Buffer.BlockCopy(frame, 0, withXor, 0, frame.Length);
                withXor[frame.Length] = SessionCipher.Xor(frame, frame.Length);
                frame = withXor;
            }

            lock (sendLock)
                Write(cipher.Encrypt(frame));
        }

        /// <summary>Закрывает соединение.</summary>
        public void Close() => client.Close();

        /// <summary>
        /// Обрабатывает одно сообщение (одно чтение сокета). Возвращает кадр для обработки устройством,
        /// либо null, если сообщение было шагом авторизации или отброшено.
        /// </summary>
        /// <exception cref="InvalidOperationException">Авторизация не пройдена: соединение надо закрыть.</exception>
        internal byte[] Receive(byte[] message)
        {
            if (serverRnd == null)
            {
                Step1(message);
                return null;
            }

            lock (sendLock)
            {
                var plain = cipher.Decrypt(message) ?? throw new InvalidOperationException("Неверный шифротекст.");
                if (!Authorized)
                {
                    Step2(plain);
                    return null;
                }

                if (!UsbScheme)
                    return plain;

                // USB-схема: последний байт — XOR остальных; кадр с неверной суммой отбрасывается.
                if (plain.Length < 2 || SessionCipher.Xor(plain, plain.Length - 1) != plain[plain.Length - 1])
                    return null;

                var frame = new byte[plain.Length - 1];
                Buffer.BlockCopy(plain, 0, frame, 0, frame.Length);
                return frame;
            }
        }

        private void Step1(byte[] m)
        {
            serverRnd = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(serverRnd);

            byte[] reply;
            if (m.Length == 9 && m[0] == 0xD9 && m[1] == 0x05 && m[2] == 0x06 && SessionCipher.Xor(m, 8) == m[8])
            {
                // "webi": D9 05 06 enc r0..r3 xor -> D9 05 86 01 s0..s3 xor (шифрование включено всегда).
                clientRnd = new[] { m[4], m[5], m[6], m[7] };
                reply = new byte[] { 0xD9, 0x05, 0x86, 0x01, serverRnd[0], serverRnd[1], serverRnd[2], serverRnd[3], 0 };
            }
            else if (m.Length == 8 && m[0] == 0x86 && m[1] == 0x06 && m[2] == 0x01 && SessionCipher.Xor(m, 7) == m[7])
            {
                // USB-схема: 86 06 01 r0..r3 xor -> 86 06 81 s0..s3 xor.
                UsbScheme = true;
                clientRnd = new[] { m[3], m[4], m[5], m[6] };
                reply = new byte[] { 0x86, 0x06, 0x81, serverRnd[0], serverRnd[1], serverRnd[2], serverRnd[3], 0 };
            }
            else
            {
                throw new InvalidOperationException("Неверный формат пакета авторизации.");
            }

            reply[reply.Length - 1] = SessionCipher.Xor(reply, reply.Length - 1);
            cipher = new SessionCipher(serverRnd, clientRnd, passwordMd5);
            Write(reply);
        }

        private void Step2(byte[] p)
        {
            // "webi": D9 10 07 hash16 xor; USB-схема: 91 07 hash16 xor.
            var offset = UsbScheme ? 2 : 3;
            var ok = p.Length == offset + 17
                     && (UsbScheme ? p[0] == 0x91 && p[1] == 0x07 : p[0] == 0xD9 && p[1] == 0x10 && p[2] == 0x07)
                     && SessionCipher.Xor(p, p.Length - 1) == p[p.Length - 1];
            var proof = SessionCipher.PasswordProof(serverRnd, clientRnd, passwordMd5);
            for (var i = 0; ok && i < 16; i++)
                ok = p[offset + i] == proof[i];

            // Неверный пароль: устройство не отвечает и закрывает соединение.
            if (!ok)
                throw new InvalidOperationException("Ошибка авторизации.");

            Authorized = true;
            var reply = new byte[] { p[0], 0x02, 0x87, 0 };
            reply[3] = SessionCipher.Xor(reply, 3);
            Write(cipher.Encrypt(reply));
        }

        private void Write(byte[] data) => client.GetStream().Write(data, 0, data.Length);
    }
}
