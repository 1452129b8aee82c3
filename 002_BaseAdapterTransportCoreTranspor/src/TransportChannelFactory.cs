/*
 * Turns an adapter connection string into a transport holder. It first tries to parse the string
 * as a scheme URI; if that fails, it treats the whole string as a USB device identifier. A parsed
 * URI yields up to three transports, added in this order: cloud proxy (serial number), Ethernet
 * (IP address), then USB. Each branch sets its flag in the holder's EnabledTransport. Along the
 * way the caller's AdapterDescription is filled with a human-readable name and connection string,
 * and a failing branch is only logged so that the remaining branches still run.
 */
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BaseAdapter.Exceptions;
using BaseAdapterTransport.Core.Transport.Impl;
using Core;
using Core.Adapters;
using Core.SApi;
using log4net;
using HidDeviceTransport = BaseAdapterTransport.Core.Transport.Impl.HidDeviceTransport;

namespace BaseAdapterTransport.Core.Transport
{
    /// <summary>
    /// Фабрика транспортных каналов для адаптеров.
    /// </summary>
    public class TransportChannelFactory : ITransportChannelFactory
    {
        /// <summary>
        ///     Лог.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        ///     Token для принудительного завершения открытия.
        /// </summary>
        private CancellationTokenSource OpenCancelCts { get; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="openCancelCts">Token для принудительного завершения открытия.</param>
        public TransportChannelFactory(CancellationTokenSource openCancelCts)
        {
            // A null source is rejected here, so every collaborator this factory creates receives
            // the same non-null cancellation source.
            OpenCancelCts = openCancelCts ?? throw new ArgumentNullException(nameof(openCancelCts));
        }

        /// <summary>
        /// Besides returning the holder, this writes AdapterName, Name and ConnectionString into
        /// the caller's description. It sets hidInformation to the HID transport if one is created
        /// and to null otherwise.
        /// </summary>
        public ITransportHolder CreateTransportChannel(string adapterName,
            AdapterDescription description, out IHidInformation hidInformation)
        {
            var enabledTransport = TransportType.None;
            var collaborator = new TransportCollaborator(OpenCancelCts);
            // The holder wraps the collaborator before any transport is added, so transports added
            // below become part of the returned holder.
            var holder = new TransportHolder(collaborator, 60000, 31000);

            var old_style = false;

            AdapterConnectionDto connectionParams = null;
            AdapterUrlConverter connectionOptions = null;
            description.AdapterName = adapterName;

            // Разбор параметров подключения по подтиповой схеме в 12ом  [@CM-571]
            try
            {
                // Any failure here sends the call down the legacy path: an invalid URI, or an
                // exception from the converter. A plain USB device path that is not a URI is the
                // expected example.
                connectionOptions = new AdapterUrlConverter(new Uri(adapterName));
                connectionParams = connectionOptions.ConnectionParams;

            }
            catch (Exception)
            {
                old_style = true;
                Log.Debug("Панель-Х-ПРО: не удалось разобрать Ethernet|Cloud|USB параметры подключения по схеме. Возможно это открытие в старом стиле по USB-идентификатору.");
            }

            // Открытие по старой схеме USB-дескриптора  [@CM-571]
            if (old_style)
            {
                try
                {
                    Log.Debug($"Панель-Х-ПРО: пробуем открыть по старой USB-схеме. Строка подключения: {adapterName}.");
                    // On the legacy path the whole adapter name is the HID identifier. The holder
                    // is returned early with this one transport, and EnabledTransport is not
                    // assigned.
                    var r = new HidDeviceTransport(adapterName);
                    description.Name = "USB";
                    description.ConnectionString = adapterName;
                    description.AdapterName = adapterName;
                    hidInformation = r;
                    collaborator.AddTransport(r);
                    return holder;
                }
                catch (Exception e)
                {
                    Log.Debug($"Панель-Х-ПРО: по старой USB-схеме не удалось открыть соединение. Строка подключения: {adapterName}.", e);
                    // The original exception is only logged, and the caller gets an
                    // OpenAdapterException. Because this throws, hidInformation needs no
                    // assignment on this path.
                    throw new OpenAdapterException("Не найден транспорт для открытия адаптера");
                }
            }
            // These checks state the invariant that only a successfully parsed URI reaches this
            // point. The code below dereferences connectionParams and connectionOptions without
            // null checks.
            Check.Ensure(!old_style, "Здесь мы не должны оказаться, т.к. далее данные для подключения д.б. уже разобраны по схеме.");
            Check.EnsureNotNull(connectionParams, "Здесь мы не должны оказаться, т.к. далее данные для подключения д.б. уже разобраны по схеме.");
            Check.EnsureNotNull(connectionOptions, "Здесь мы не должны оказаться, т.к. далее данные для подключения д.б. уже разобраны по схеме.");

            // Формируем человеко-читаемое описание подключения
            try
            {
                // Тип подключения = [Tunnel - Ethernet - CloudProxy - USB]
                description.Name = "Ethernet";

                // The schema prefix is picked by priority: IP plus port beats tunnel, then USB,
                // then serial number. For example, a tunnel together with an IP and port gives
                // "webi", so the tunnel text is not appended, while Name still says "Tunnel".
                string schema = null;
                if (connectionParams.Tunnel != null)
                {
                    description.Name = "Tunnel";
                    schema = "tunnel";
                }

                // Both the address and the port must be present. An address without a port does
                // not count for the description, although the Ethernet transport below only checks
                // the address.
                if (((connectionParams.ConnectionIpAddr != null) && connectionParams.ConnectionIpPort.HasValue))
                {
                    schema = connectionParams.ForceUsbScheme ? "ethernet+usb" : "webi";
                }
                if ((schema == null)
                    && (!String.IsNullOrEmpty(connectionParams.UsbDevice)))
                {
                    schema = "usb";
                }
                if ((schema == null)
                    && (!String.IsNullOrEmpty(connectionParams.SerialNumber)))
                {
                    schema = "cloud";
                }

                // This throw is caught by the handler just below. A URI with no recognised
                // parameters therefore leaves ConnectionString unchanged and only logs, without
                // aborting the open.
                if (schema == null) throw new Exception("Некорректно закодирован URI адаптера");

                var sb = new StringBuilder();
                sb.AppendFormat("{0}://", schema);

                if (schema == "tunnel")
                {
                    sb.AppendFormat("{0}", connectionParams.Tunnel);
                }

                bool prev = false;
                if (((connectionParams.ConnectionIpAddr != null) && connectionParams.ConnectionIpPort.HasValue))
                {
                    sb.AppendFormat("{0}:{1}", connectionParams.ConnectionIpAddr, connectionParams.ConnectionIpPort);
                    prev = true;
                }

                if (!string.IsNullOrEmpty(connectionParams.UsbDevice))
                {
                    if (prev) sb.Append(", ");
                    sb.AppendFormat("USB={0}", connectionParams.UsbDevice);
                    prev = true;
                }

                if (!string.IsNullOrEmpty(connectionParams.SerialNumber))
                {
                    if (prev) sb.Append(", ");
                    sb.AppendFormat("CLOUD={0}", connectionParams.SerialNumber);
                }

                description.ConnectionString = sb.ToString();
            }
            catch (Exception e)
            {
                Log.Debug("Панель-Х-ПРО: не удалось сформировать человеко-читаемое описание Ethernet|Cloud|USB подключения.", e);
            }

            ///////////////////////////////
            // Попытка открыть по схеме
            ///////////////////////////////

            // 1) CloudProxy (Если есть)
            try
            {
                // A non-empty serial number enables the cloud path. The proxy is wrapped in
                // CryptoUsb with the MD5 password code, then in UsbWrapper.
                if (!String.IsNullOrEmpty(connectionOptions.ConnectionParams.SerialNumber))
                {
                    enabledTransport |= TransportType.CloudProxy;
                    ITransportChannel proxy = new UsbWrapper(
                        new CryptoUsb(
                            new CloudProxy(connectionOptions.ConnectionParams.SerialNumber),
                            connectionOptions.ConnectionPasswordMd5Code));
                    // Добавляем CloudProxy транспорт
                    collaborator.AddTransport(proxy);
                    // Spaces are stripped from the serial number only in this log text; the proxy
                    // above received the serial number unchanged.
                    Log.DebugFormat("{0} адаптер добавлен, SN: {1}", "CloudProxy",
                        connectionOptions.ConnectionParams.SerialNumber.Replace(" ", String.Empty));
                }
            }
            catch (Exception e)
            {
                Log.Debug("Панель-Х-ПРО: не удалось разобрать Cloud-параметры подключения по схеме.", e);
            }

            // 2) WebPort, EthernetUsb или CryptoWeb (Если есть)
            try
            {
                // Определяем наличие адреса соединения
                if (!String.IsNullOrEmpty(connectionOptions.ConnectionParams.ConnectionIpAddr))
                {
                    enabledTransport |= TransportType.WebPort;
                    var uri = new Uri(Regex.Replace(connectionOptions.CorrectedUri.AbsoluteUri,
                        "@(\\w+)/",
                        string.Format("@{0}:{1}/",
                            connectionOptions.ConnectionParams.ConnectionIpAddr,
                            connectionOptions.ConnectionParams.ConnectionIpPort),
                        RegexOptions.Compiled
                    ));
                    WebPort webChannel = new WebPort(uri);
                    // ForceUsbScheme picks the USB-style crypto stack over the web port. Otherwise
                    // CryptoWebPort is used, with its third argument set to true.
                    if (connectionOptions.ConnectionParams.ForceUsbScheme)
                    {
                        collaborator.AddTransport(new UsbWrapper(new CryptoUsb(webChannel, connectionOptions.ConnectionPasswordMd5Code)));
                        Log.DebugFormat("Ethernet/USB адаптер добавлен: {0}", uri);
                    }
                    else
                    {
                        collaborator.AddTransport(new CryptoWebPort(webChannel, connectionOptions.ConnectionPasswordMd5Code, true));
                        Log.DebugFormat("{0} адаптер добавлен: {1}", "CryptoWebPort", uri);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug("Панель-Х-ПРО: не удалось разобрать Ethernet-параметры подключения по схеме.", e);
            }

            // 3) USB
            hidInformation = null;
            try
            {
                var uri = connectionParams.UsbDevice;
                // USB is checked last. The description is switched to "USB" only when neither the
                // cloud nor the Ethernet transport was added before it.
                if (!string.IsNullOrEmpty(uri))
                {
                    enabledTransport |= TransportType.UsbDevice;
                    var transport = new HidDeviceTransport(uri);
                    // Формируем человеко-читаемое описание подключения по USB в том случае, если USB единственный транспорт.
                    if (collaborator.Count == 0)
                    {
                        description.Name = "USB";
                        description.ConnectionString = uri;
                    }

                    hidInformation = transport;
                    // hidInformation is assigned before AddTransport. If AddTransport throws, the
                    // out value still points at this transport, even though it was not added.
                    collaborator.AddTransport(transport);
                    Log.DebugFormat("{0} адаптер добавлен: {1}", "USB", uri);
                }
            }
            catch (Exception e)
            {
                Log.Debug("Панель-Х-ПРО: не удалось разобрать USB-параметры подключения по новой схеме.", e);
            }

            // Проверяем наличие транспорта
            if (collaborator.Count == 0)
            {
                // This is reached only when no branch added a transport: every branch either was
                // absent or failed. The exception carries an error description with a format key.
                Log.Error("Не найден транспорт для открытия адаптера");
                throw new OpenAdapterException("Не найден транспорт для открытия адаптера") +
                      new ErrorDescription
                      {
                          FormatString = "@+OpenAdapter.ConnectionPort"
                      };
            }

            // The flags record each branch that was attempted, including branches whose transport
            // construction failed after the flag was set.
            holder.EnabledTransport = enabledTransport;
            return holder;
        }
    }
}
