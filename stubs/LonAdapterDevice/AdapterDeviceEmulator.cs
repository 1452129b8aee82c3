// Stand-in for the LON bus adapter device: a loopback TCP emulator of its Ethernet port. It does
// the "webi" and USB-scheme authorization and the AES chain, then hands every frame to OnFrame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace LonAdapterDevice
{
    public class AdapterDeviceEmulator : IDisposable
    {
        private readonly TcpListener listener;
        private readonly byte[] passwordMd5;
        private readonly ConcurrentDictionary<DeviceSession, bool> sessions = new ConcurrentDictionary<DeviceSession, bool>();

        /// <param name="password">Пароль доступа к сетевому интерфейсу.</param>
        public AdapterDeviceEmulator(string password)
        {
            using (var md5 = MD5.Create())
                passwordMd5 = md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty));

            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "AdapterDeviceEmulator" }.Start();
        }

        /// <summary>Порт Ethernet-интерфейса.</summary>
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Открытые соединения.</summary>
        public ICollection<DeviceSession> Sessions => sessions.Keys;

        /// <summary>
        /// Регистрирует устройство в облаке (заменитель облачного сервера, DevCloudRelay), чтобы оно было
        /// доступно по серийному номеру.
        /// </summary>
        public void RegisterInCloud(string cloudAddress, string serialNumber)
        {
            var uri = new Uri(cloudAddress);
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            {
                var stream = tcp.GetStream();
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                writer.WriteLine($"REGISTER {serialNumber} 127.0.0.1 {Port}");
                var answer = new StreamReader(stream, Encoding.UTF8).ReadLine();
                if (answer != "RESULT ERR_OK")
                    throw new IOException("Облако не зарегистрировало устройство: " + answer);
            }
        }

        public void Dispose()
        {
            listener.Stop();
            foreach (var session in sessions.Keys)
                session.Close();
        }

        /// <summary>
        /// Обработка кадра, принятого после авторизации (на USB-схеме — уже без XOR).
        /// Здесь устройство отвечает через <see cref="DeviceSession.Send"/>; по умолчанию — эхо.
        /// </summary>
        protected virtual void OnFrame(DeviceSession session, byte[] frame)
        {
            session.Send(frame);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var tcp = listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true, Name = "AdapterDeviceEmulator session" }.Start();
                }
            }
            catch (Exception)
            {
                // остановлен
            }
        }

        private void Serve(TcpClient tcp)
        {
            var session = new DeviceSession(tcp, passwordMd5);
            sessions[session] = true;
            try
            {
                var stream = tcp.GetStream();
                var buffer = new byte[4096];
                int n;
                // Одно чтение — одно сообщение: клиент ждет ответа на каждое.
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var message = new byte[n];
                    Array.Copy(buffer, message, n);
                    var frame = session.Receive(message);
                    if (frame != null)
                        OnFrame(session, frame);
                }
            }
            catch (Exception)
            {
                // разрыв связи или неудачная авторизация
            }
            finally
            {
                sessions.TryRemove(session, out _);
                tcp.Close();
            }
        }
    }
}
