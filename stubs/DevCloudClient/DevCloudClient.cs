// Stand-in for the cloud client library (Telvanor.DevCloud.DevCloudClient). It talks to the
// stand-in cloud server (DevCloudRelay) at CloudUri over TCP with text lines:
//   client -> server: PROXY sn | CLOSEPROXY sn | WAITPROXY sn | SEND sn base64 | SET sn key base64 | GET sn key
//   server -> client: RESULT code [base64] (answer to the last command) | DATA sn base64 | ERROR sn code
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Telvanor.DevCloud.DevCloudClient
{
    public class DevCloudClient : IDevCloudClient
    {
        private readonly object commandLock = new object();
        private readonly BlockingCollection<string[]> results = new BlockingCollection<string[]>();
        private TcpClient client;
        private StreamWriter writer;
        private volatile bool connected;

        /// <summary>Адрес облачного сервера (http://host:port/).</summary>
        public string CloudUri { get; set; }

        /// <summary>Предельное ожидание ответа сервера на команду, мс.</summary>
        public int CommandTimeout { get; set; } = 30000;

        public event EventHandler<ProxyDataEventArgs> ProxyData;

        public event EventHandler<ErrorEventArgs> Error;

        public bool IsConnected() => connected;

        public bool Open(int timeoutMs)
        {
            if (connected)
                return true;

            var uri = new Uri(CloudUri);
            var tcp = new TcpClient();
            try
            {
                if (!tcp.ConnectAsync(uri.Host, uri.Port).Wait(timeoutMs) || !tcp.Connected)
                {
                    tcp.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                tcp.Close();
                return false;
            }

            client = tcp;
            var stream = tcp.GetStream();
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(stream, Encoding.UTF8);
            connected = true;
            new Thread(() => ReadLoop(reader)) { IsBackground = true, Name = "DevCloudClient" }.Start();
            return true;
        }

        public void Close()
        {
            connected = false;
            client?.Close();
        }

        public DevCloudClientErrors CreateProxy(string sn) => Command("PROXY " + sn, out _);

        public DevCloudClientErrors CloseProxy(string sn) => Command("CLOSEPROXY " + sn, out _);

        public DevCloudClientErrors CreateWaitProxy(string sn) => Command("WAITPROXY " + sn, out _);

        public DevCloudClientErrors SendData(string sn, byte[] data) => Command("SEND " + sn + " " + Convert.ToBase64String(data), out _);

        public DevCloudClientErrors Set(string sn, string key, string data) =>
            Command("SET " + sn + " " + key + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(data ?? string.Empty)), out _);

        public DevCloudClientErrors TryGet(string sn, string key, out string data)
        {
            var err = Command("GET " + sn + " " + key, out var value);
            data = err == DevCloudClientErrors.ERR_OK && value != null ? Encoding.UTF8.GetString(Convert.FromBase64String(value)) : null;
            return err;
        }

        public void Dispose()
        {
            Close();
        }

        private DevCloudClientErrors Command(string line, out string value)
        {
            value = null;
            if (!connected)
                return DevCloudClientErrors.NotConnected;

            lock (commandLock)
            {
                while (results.TryTake(out _))
                {
                }

                try
                {
                    writer.WriteLine(line);
                }
                catch (Exception)
                {
                    return DevCloudClientErrors.ERR_CLOSED;
                }

                if (!results.TryTake(out var result, CommandTimeout))
                    return DevCloudClientErrors.ERR_TIMEOUT;
                if (result == null)
                    return DevCloudClientErrors.ERR_CLOSED;

                value = result.Length > 2 ? result[2] : null;
                return (DevCloudClientErrors)Enum.Parse(typeof(DevCloudClientErrors), result[1]);
            }
        }

        private void ReadLoop(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(' ');
                    switch (parts[0])
                    {
                        case "RESULT":
                            results.Add(parts);
                            break;
                        case "DATA":
                            ProxyData?.Invoke(this, new ProxyDataEventArgs { IdSn = parts[1], Data = Convert.FromBase64String(parts[2]) });
                            break;
                        case "ERROR":
                            Error?.Invoke(this, new ErrorEventArgs { IdSn = parts[1], ClientError = (DevCloudClientErrors)Enum.Parse(typeof(DevCloudClientErrors), parts[2]) });
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            var wasConnected = connected;
            connected = false;
            results.Add(null);
            if (wasConnected)
                Error?.Invoke(this, new ErrorEventArgs { ClientError = DevCloudClientErrors.ERR_CLOSED });
        }
    }
}
