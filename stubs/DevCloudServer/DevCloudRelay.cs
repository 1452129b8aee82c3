// Stand-in for the cloud server that the cloud client library talks to. It listens on loopback,
// keeps the devices registered with "REGISTER sn host port" and, on PROXY sn, opens a TCP link to
// that device's Ethernet port and relays bytes both ways (see DevCloudClient for the line format).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Telvanor.DevCloud.DevCloudClient
{
    public class DevCloudRelay : IDisposable
    {
        private readonly TcpListener listener;
        private readonly ConcurrentDictionary<string, IPEndPoint> devices = new ConcurrentDictionary<string, IPEndPoint>();
        private readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        /// <summary>Принятые от клиентов команды, по порядку.</summary>
        public ConcurrentQueue<string> Commands { get; } = new ConcurrentQueue<string>();

        public DevCloudRelay()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "DevCloudRelay" }.Start();
        }

        /// <summary>Адрес для настройки TelvanorDevCloudAddress.</summary>
        public string Address => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";

        public void Dispose()
        {
            listener.Stop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var tcp = listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true, Name = "DevCloudRelay client" }.Start();
                }
            }
            catch (Exception)
            {
                // остановлен
            }
        }

        private void Serve(TcpClient tcp)
        {
            var proxies = new ConcurrentDictionary<string, TcpClient>();
            var writeLock = new object();
            using (tcp)
            {
                var stream = tcp.GetStream();
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                Action<string> send = s => { lock (writeLock) writer.WriteLine(s); };
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Commands.Enqueue(line);
                        var p = line.Split(' ');
                        send("RESULT " + Execute(p, proxies, send));
                    }
                }
                catch (Exception)
                {
                }

                foreach (var proxy in proxies.Values)
                    proxy.Close();
            }
        }

        private string Execute(string[] p, ConcurrentDictionary<string, TcpClient> proxies, Action<string> send)
        {
            var sn = p.Length > 1 ? p[1] : string.Empty;
            switch (p[0])
            {
                case "REGISTER":
                    devices[sn] = new IPEndPoint(IPAddress.Parse(p[2]), int.Parse(p[3]));
                    return DevCloudClientErrors.ERR_OK.ToString();

                case "PROXY":
                    if (proxies.ContainsKey(sn))
                        return DevCloudClientErrors.ERR_CREATE_PROXY_BEFORE.ToString();
                    if (!devices.TryGetValue(sn, out var endPoint))
                        return DevCloudClientErrors.ERR_CLIENT_OFFLINE.ToString();
                    var device = new TcpClient();
                    try
                    {
                        device.Connect(endPoint);
                    }
                    catch (SocketException)
                    {
                        device.Close();
                        return DevCloudClientErrors.ERR_CLIENT_OFFLINE.ToString();
                    }

                    proxies[sn] = device;
                    new Thread(() => Pump(sn, device, proxies, send)) { IsBackground = true, Name = "DevCloudRelay proxy" }.Start();
                    return DevCloudClientErrors.ERR_OK.ToString();

                case "CLOSEPROXY":
                    if (!proxies.TryRemove(sn, out var closed))
                        return DevCloudClientErrors.ERR_CLOSE_PROXY_BEFORE.ToString();
                    closed.Close();
                    return DevCloudClientErrors.ERR_OK.ToString();

                case "WAITPROXY":
                    return (devices.ContainsKey(sn) ? DevCloudClientErrors.ERR_OK : DevCloudClientErrors.ERR_CLIENT_OFFLINE).ToString();

                case "SEND":
                    if (!proxies.TryGetValue(sn, out var target))
                        return DevCloudClientErrors.ERR_CREATE_PROXY_BEFORE.ToString();
                    try
                    {
                        var data = Convert.FromBase64String(p[2]);
                        target.GetStream().Write(data, 0, data.Length);
                        return DevCloudClientErrors.ERR_OK.ToString();
                    }
                    catch (Exception)
                    {
                        return DevCloudClientErrors.ERR_SEND_PROXY_DATA.ToString();
                    }

                case "SET":
                    values[sn + "/" + p[2]] = p[3];
                    return DevCloudClientErrors.ERR_OK.ToString();

                case "GET":
                    return values.TryGetValue(sn + "/" + p[2], out var value)
                        ? DevCloudClientErrors.ERR_OK + " " + value
                        : DevCloudClientErrors.ERR_INTERNAL.ToString();

                default:
                    return DevCloudClientErrors.ERR_HANDLER.ToString();
            }
        }

        /// <summary>Передает клиенту все, что присылает устройство, пока оно не закроет связь.</summary>
        private static void Pump(string sn, TcpClient device, ConcurrentDictionary<string, TcpClient> proxies, Action<string> send)
        {
            var buffer = new byte[4096];
            try
            {
                var stream = device.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var data = new byte[n];
                    Array.Copy(buffer, data, n);
                    send("DATA " + sn + " " + Convert.ToBase64String(data));
                }
            }
            catch (Exception)
            {
            }

            // Связь закрыло устройство (а не CLOSEPROXY): клиенту сообщается, что устройство оффлайн.
            if (proxies.TryRemove(sn, out _))
            {
                device.Close();
                try
                {
                    send("ERROR " + sn + " " + DevCloudClientErrors.ERR_CLIENT_OFFLINE);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
