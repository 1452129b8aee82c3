/*
 * Wraps a cloud client library as a transport channel to one device, identified by a normalized
 * serial number. Open creates the client and connects over HTTP with bounded retries. It then
 * creates a proxy channel for the serial number and subscribes to the client's data and error
 * events. Incoming data is queued under a lock and signalled through one event, while the open
 * flag drives a second event, so a blocked reader wakes either on data or on close. Any send
 * failure, read timeout or error notification calls Close, which detaches the client atomically,
 * so the caller must call Open again. After Dispose the public I/O methods throw
 * ObjectDisposedException.
 */
namespace BaseAdapterTransport.Core.Transport.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvanor.Configuration;
    using Telvanor.DevCloud.DevCloudClient;

    using log4net;

    using global::Core;
    using global::Core.Common;
    using global::Core.SApi;

    using Localization.Attributes;

    /// <summary>Клиент прокси облачного сервера Аргус.</summary>
    /// <remarks>Поток неопределен.</remarks>
    public class CloudProxy : ITransportChannel, IDisposable
    {
        /// <summary>Идентификатор.</summary>
        public const string ID = "TelvanorDevCloud";

        /// <summary>Значение по умолчанию предельного ожидания ответа от облака.</summary>
        public const int DefaultNetTimeout = 30000;

        /// <summary>Минимальный таймаут ответа от облака.</summary>
        public const int MinNetTimeout = 5000;
        
        /// <summary>Ошибки при подключении.</summary>
        public ICollection<ErrorDescription> OpenErrors { get; } = new List<ErrorDescription>();

        /// <summary>Параметры подключения.</summary>
        public Parameters ConnectionParameters { get; } = new Parameters();

        /// <summary>Подключенный Cloud Client.</summary>
        private volatile IDevCloudClient devCloudClient;

        /// <summary>Серийный номер параметра OpenPort'а.</summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly string sn;

        /// <summary>Был ли вызван Open().</summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private volatile bool openCaused;

        /// <summary>Идентификатор устройства SN.</summary>
        private readonly string idSn;

        /// <summary>Полный идентификатор канала для передачи.</summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string channelIdent;
        
        /// <summary>Есть входящие данные.</summary>
        private readonly ManualResetEventSlim incomeHasAnything;

        /// <summary>Есть какие-то ошибки.</summary>
        private readonly ManualResetEventSlim hasErrors;

        /// <summary>Финализированный объект или нет.</summary>
        private volatile bool disposed;

        /// <summary>Конфигурация.</summary>
        private static ISystemConfiguration Configuration => Telvanor.Configuration.Configuration.Instance.SystemConfiguration;
        
        /// <summary>Данные получены.</summary>
        private readonly Queue<byte[]> income = new Queue<byte[]>();

        /// <summary>Блокиратор дескриптора.</summary>
        private readonly object incomeHasAnythingSyncObj = new object();

        /// <summary>Время жизни соединения.</summary>
        private readonly Stopwatch writeReadDelta0 = new Stopwatch();

        /// <summary>Время отправки.</summary>
        private readonly Stopwatch writeReadDelta1 = new Stopwatch();

        /// <summary>Время приема.</summary>
        private readonly Stopwatch writeReadDelta2 = new Stopwatch();


        /// <summary>Токен отмены, передаваемый извне.</summary>
        private CancellationToken shutdownToken = CancellationToken.None;

        /// <summary>Инициализирует экземпляр класса <see cref="CloudProxy"/>.</summary>
        /// <param name="idSn">Серийный номер устройства.</param>
        /// <exception cref="ArgumentException"><paramref name="idSn"/> is null or empty</exception>
        public CloudProxy(string idSn)
        {
            // The check runs on the raw input before normalization, so null never reaches Replace.
            if(string.IsNullOrWhiteSpace(idSn))
                throw new ArgumentException("Device serial number must not be null or empty", nameof(idSn));

            // Spaces and dashes are stripped and the result is upper-cased, so "ab-12 34" becomes
            // "AB1234". The second check catches input such as "--", which passes the whitespace
            // test but normalizes to an empty string.
            this.sn = idSn.Replace(" ", string.Empty).Replace("-", string.Empty).ToUpperInvariant();
            if(string.IsNullOrWhiteSpace(this.sn))
                throw new ArgumentException("Device serial number must not be null or empty", nameof(idSn));

            // The same normalized form is kept for ordinal comparison with the serial numbers
            // carried by incoming events, so an event is accepted only when its serial number
            // already has exactly this upper-cased form without dashes.
            this.idSn = idSn.Replace(" ", string.Empty).Replace("-", string.Empty).ToUpperInvariant();
            // Both events start unsignalled; incomeHasAnything is set while the queue is
            // non-empty, and hasErrors is set whenever OpenCaused is assigned false.
            this.incomeHasAnything = new ManualResetEventSlim(false);
            this.hasErrors = new ManualResetEventSlim(false);
        }

        /// <summary>Открыто ли соединение.</summary>
        public bool IsOpen
        {
            // Wait(0) polls hasErrors without blocking. The disposed test comes first, so
            // IsConnected, which throws after disposal, is never reached on a disposed object.
            get
            {
                // Если клиент отсутствует, то не должно быть соединения.
                return !disposed && !hasErrors.Wait(0) && OpenCaused && IsConnected();
            }
        }

        /// <summary>Соединение открыто.</summary>
        public event EventHandler Opened;

        /// <summary>Gets ident dev cloud: sn.</summary>
        public string ChannelIdent => this.channelIdent ?? (this.channelIdent = ID + ": " + idSn);

        /// <summary>Была ли исходная команда на подключение.</summary>
        private bool OpenCaused
        {
            get
            {
                return this.openCaused;
            }

            // The setter mirrors the flag into hasErrors: true resets it and false sets it.
            // Setting it wakes any reader blocked in TryDequeue at index 0 when the channel goes
            // down.
            set
            {
                this.openCaused = value;
                // If the event has already been disposed, the exception is swallowed so that
                // setting the flag never throws.
                try
                {
                    if(!disposed)
                        if(value)
                            this.hasErrors.Reset();
                        else
                            this.hasErrors.Set();
                }
                catch(ObjectDisposedException)
                {
                }
            }
        }
        
        /// <summary>Создать.</summary>
        /// <param name="cancel">Токен для отмены открытия порта.</param>
        /// <returns>Удалось ли соединиться успешно.</returns>
        public bool Open(CancellationToken cancel)
        {
            // Open throws ObjectDisposedException after disposal instead of returning false.
            this.EnsureThatNotDisposed();

            // 1. Чистка.
            this.shutdownToken = cancel;

            try
            {
                // 2. Уже есть соединение.
                if(this.IsOpen)
                {
                    // An existing live connection is reused as is, and its queued data is not
                    // cleared.
                    log.Debug(this.ChannelIdent + ": Соединение с облаком уже установлено.");
                    return true;
                }

                // 3. Соединяемся с облаком.
                log.Debug(this.ChannelIdent + ": Соединяемся с облаком…");

                // Close clears OpenErrors and tears down any stale client, so the error list
                // reflects only this attempt and the new client replaces nothing still subscribed.
                this.Close();

                #region Создание клиента облака.
                try
                {
                    // A failure here is only logged; the field stays null and the next step
                    // reports it as an internal error.
                    this.devCloudClient = new DevCloudClient{ CloudUri = Configuration.TelvanorDevCloudAddress, CommandTimeout = ConnectionParameters.CommandTimeout };
                }
                catch(Exception e)
                {
                    log.Error(this.ChannelIdent + ": Ошибка при инициализации CloudClient.", e);
                }
                #endregion Создание клиента облака.
                
                // 4. Был ли создан объект подключения.
                var cloudClient = this.SafeGetClient();
                // With no client, the error key comes from the localization attribute on
                // CloudClientErrors.InternalError.
                if(cloudClient == null)
                {
                    this.OpenErrors.Add(new ErrorDescription{ FormatString = CloudClientErrors.InternalError.GetEnumAttribute<CloudClientErrors, DescriptionLocAttribute>().Key });
                    return false;
                }

                #region Соединяемся с облаком по Http.
                // The stopwatch bounds the whole connect loop by OpenProxyAttemptsTimeout (60000
                // ms by default).
                var stopwatch = Stopwatch.StartNew();
                bool ok;
                var attempts = 0;
                // Clearing the flag before connecting signals hasErrors, so IsOpen stays false
                // until the proxy exists.
                this.OpenCaused = false;
                // Each pass succeeds if the client is already connected or Open(60000) succeeds.
                // With the defaults, the sixth failure makes attempts 6 > 5 and breaks, so at most
                // six Open calls with 2000 ms sleeps between them. A single Open that blocks for
                // 60 s already ends the loop through the elapsed-time test.
                while(!(ok = cloudClient.IsConnected() || cloudClient.Open(60000)) && stopwatch.ElapsedMilliseconds < ConnectionParameters.OpenProxyAttemptsTimeout)
                {
                    attempts++;
                    // Cancellation is checked only between failed attempts; the exception escapes
                    // through the rethrow below.
                    this.shutdownToken.ThrowIfCancellationRequested();

                    if(attempts > ConnectionParameters.MaxAttemptsIfCloudOffline)
                        break;
                    Thread.Sleep(ConnectionParameters.NextAttemptDelay);
                }

                // On failure the error names only the host part of the configured cloud address.
                if(!ok)
                {
                    if(log.IsWarnEnabled)
                        log.Warn(this.ChannelIdent + ": Не удалось соединиться с облаком.");
                    var ci = new Uri(Configuration.TelvanorDevCloudAddress);
                    this.OpenErrors.Add(new ErrorDescription{ FormatString = "@+OpenAdapter.Cloud.Unavailable", Parameters = new object[]{ ci.Host } });
                    return false;
                }
                #endregion Соединяемся с облаком по Http.

                // A second cancellation check runs after the connect and before the proxy channel
                // is created.
                this.shutdownToken.ThrowIfCancellationRequested();

                #region Создание прокси канала данных.
                // CreateProxy records its own error, but Close clears OpenErrors, so exactly one
                // invalid-serial-number entry remains. OpenCaused is still false here, so Close
                // skips CloseProxy and only closes and releases the client.
                if(!this.CreateProxy())
                {
                    this.Close();
                    this.OpenErrors.Add(new ErrorDescription{ FormatString = "@+OpenAdapter.Cloud.InvalidSerialNumber", Parameters = new object[]{ this.sn } });
                    return false;
                }
                #endregion Создание прокси канала данных.

                // 5. Обработчики событий.
                this.devCloudClient.ProxyData += this.OnProxyData;
                // The handlers are attached only after the proxy channel exists; Close detaches
                // both from the client it removes.
                this.devCloudClient.Error += this.OnError;

                // 6. Выход.
                this.OpenCaused = true;
                // Setting the flag resets hasErrors, which lets IsOpen report true.
                if(log.IsDebugEnabled)
                    log.Debug(this.ChannelIdent + ": Соединение с устройством в облаке успешно установлено.");
                return true;
            }
            catch(OperationCanceledException)
            {
                // Cancellation propagates to the caller, unlike other exceptions, which are
                // converted to a false result.
                throw;
            }
            catch(Exception e)
            {
                // Any other exception is logged and reported as an invalid serial number.
                log.Error(this.ChannelIdent + ": Исключение при установке соединения.", e);
                this.OpenErrors.Add(new ErrorDescription { FormatString = "@+OpenAdapter.Cloud.InvalidSerialNumber", Parameters = new object[] { this.sn } });
                return false;
            }
        }

        /// <summary>Закрыть.</summary>
        /// <remarks>Метод может вызываться много раз.</remarks>
        public void Close()
        {
            // After disposal Close does nothing. Dispose calls Close before setting the flag, so
            // teardown still happens there.
            if (this.disposed)
                return;
            // Errors are cleared even when there is no client to close.
            this.OpenErrors.Clear();

            // 1. Чистка.
            var closeCloudClient = Interlocked.Exchange(ref this.devCloudClient, null);
            // Interlocked.Exchange hands the client to exactly one caller; concurrent or repeated
            // calls get null and return, which makes Close safe to call many times.
            if(closeCloudClient == null)
                return;

            try
            {
                // 2. Отключение обработчиков событий.
                closeCloudClient.ProxyData -= this.OnProxyData;
                // Detaching first stops a closing client from pushing more data or errors into
                // this channel.
                closeCloudClient.Error -= this.OnError;
                // The flag is read before it is cleared; clearing it signals hasErrors and wakes
                // blocked readers, and the proxy is closed only if Open had completed.
                var isOpenCaused = this.OpenCaused;
                this.OpenCaused = false;
                if(isOpenCaused)
                    this.CloseProxy(closeCloudClient);

                // Closing the connection is attempted only when connected, and its failures are
                // logged at Info level without stopping the teardown.
                try
                {
                    // 4. Отключение от сервера.
                    if(closeCloudClient.IsConnected())
                        closeCloudClient.Close();
                }
                catch(ObjectDisposedException)
                {
                    log.Info("CloudClient уже был финализирован до вызова Close().");
                }
                catch(Exception e)
                {
                    log.Info("CloudClient: исключение при закрытии соединения.", e);
                }

                // The detached client is passed to SafeSafeDispose after its connection is closed.
                closeCloudClient.SafeSafeDispose();
            }
            catch(ObjectDisposedException)
            {
            }
        }

        /// <summary>Считать информацию.</summary>
        /// <param name="timeout">Таймаут.</param>
        /// <returns>Принятые данные.</returns>
        public byte[] Read(int timeout = 0)
        {
            // 1. Проверки корректности.
            this.EnsureThatNotDisposed();
            // This is the token given to the last Open call; before any Open it is
            // CancellationToken.None.
            this.shutdownToken.ThrowIfCancellationRequested();

            // 2. Соединение закрыто?
            if(!this.IsOpen)
            {
                // A closed channel is torn down fully, and the caller gets null rather than an
                // exception.
                this.Close();
                return null;
            }

            // 3. Чтение данных в поток.
            var debug = log.IsDebugEnabled;
            // A timeout of 0 means DefaultNetTimeout (30000 ms), and TryDequeue raises positive
            // values below 5000 to 5000, so Read(1000) waits up to 5 s. Timeout.Infinite (-1) is
            // not raised and waits without limit.
            var result = timeout == 0 ? TryDequeue(out var msg, CloudProxy.DefaultNetTimeout) : TryDequeue(out msg, timeout);

            if(debug)
            {
                // Write restarts these stopwatches before and after sending, so stopping them here
                // measures total round-trip time and wait time after the send; this happens only
                // with debug logging on.
                this.writeReadDelta1.Stop();
                this.writeReadDelta2.Stop();
            }

            if(result)
                return msg;

            // A timeout or close tears down the channel, so every later Read or Write returns
            // failure until Open is called again.
            this.Close();
            if(debug)
                log.DebugFormat("{0}: Не получен ответ от устройства за {1}/{2}мс.", this.ChannelIdent, this.writeReadDelta1.ElapsedMilliseconds, this.writeReadDelta2.ElapsedMilliseconds);
            return null;
        }

        /// <summary>Отправка данных.</summary>
        /// <param name="buffer">Буфер для отправки.</param>
        /// <param name="timeout">Таймаут.</param>
        /// <returns>Удачно или нет отправлены данные.</returns>
        public bool Write(byte[] buffer, int timeout = 0)
        {
            // 1. Проверки корректности.
            this.EnsureThatNotDisposed();
            // The token is the one given to the last Open call.
            this.shutdownToken.ThrowIfCancellationRequested();

            // 2. Соединение закрыто?
            if(!this.IsOpen)
            {
                // This mirrors Read: a closed channel is torn down and reported as false.
                this.Close();
                return false;
            }

            // Write restarts writeReadDelta1 before sending and writeReadDelta2 after sending; the
            // next Read stops both for the timeout log.
            var debug = log.IsDebugEnabled;
            if(debug)
                this.writeReadDelta1.Restart();

            // SendData returns NotConnected when no client is assigned.
            var err = this.SendData(buffer);
            if(debug)
                this.writeReadDelta2.Restart();

            // Any result other than Ok closes the channel, so a single failed send ends the
            // session.
            if(err != DevCloudClientErrors.Ok)
            {
                if(debug)
                    log.DebugFormat("{0}: Не удалось отправить данные tm: {1:hh\\:mm\\:ss}, {2}", this.ChannelIdent, this.writeReadDelta0.Elapsed, err);
                this.Close();
            }

            return err == DevCloudClientErrors.Ok;
        }

        /// <summary>Cancels all outstanding I/O operations for the calling thread.</summary>
        public void CancelIo() => this.Close();

        /// <summary>Read data async.</summary>
        /// <param name="token">Cancellation token.</param>
        /// <returns>ReadAsync.</returns>
        public async Task<byte[]> ReadAsync(CancellationToken token)
        {
            // Read runs synchronously with its default 30000 ms wait, and its result is wrapped in
            // an already completed task.
            return await Task.FromResult(Read());
        }

        /// <summary>Write data async.</summary>
        /// <param name="buffer">Data.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task<bool> WriteAsync(byte[] buffer, CancellationToken token)
        {
            // Write runs synchronously with the default timeout, and its result is wrapped in an
            // already completed task.
            return await Task.FromResult(Write(buffer));
        }
        
        /// <summary>Изменились данные прокси-канала.</summary>
        /// <param name="sender">Источник - <see cref="IDevCloudClient"/>.</param>
        /// <param name="proxyDataEventArgs">Данные.</param>
        private void OnProxyData(object sender, ProxyDataEventArgs proxyDataEventArgs)
        {
            #region Проверки корректности.
            // Empty payloads are dropped, so every queued array has at least one byte.
            if(proxyDataEventArgs.Data == null || proxyDataEventArgs.Data.Length == 0)
                return;

            // Data for other serial numbers is ignored; the comparison is ordinal against the
            // normalized serial number.
            if(!string.Equals(this.idSn, proxyDataEventArgs.IdSn, StringComparison.Ordinal))
                return;
            #endregion Проверки корректности.

            // The lock is shared with TryDequeue, ClearIncome and Dispose. The event is set only
            // on the change from empty to one item; consumers reset it only when the queue drains,
            // so it stays set while any item remains.
            lock(this.incomeHasAnythingSyncObj)
            {
                this.income.Enqueue(proxyDataEventArgs.Data);
                if(this.income.Count == 1)
                    this.incomeHasAnything.Set();
            }
        }
        
        /// <summary>Произошло изменение состояния клиента.</summary>
        /// <param name="sender">Источник - <see cref="IDevCloudClient"/>.</param>
        /// <param name="e">Аргументы.</param>
        private void OnError(object sender, ErrorEventArgs e)
        {
            // A null argument is ignored.
            if(e == null)
                return;

            // 1. Ошибки клиента.
            if(log.IsDebugEnabled)
                log.DebugFormat("{0}: Принято оповещение об ошибке соединения для {1}: {2}: {3}.", this.channelIdent, ID, e.IdSn, e.ClientError);
            // The library error code is converted to CloudClientErrors before being handled.
            var state = CloudClientErrorsConverter.ToCloudClientError(e.ClientError);

            #region Обработка закрытия канала на сервере.
            var eIdSn = e.IdSn;
            // Handling is delegated to DoError with the event's serial number and the converted
            // state.
            this.DoError(eIdSn, state);
            #endregion Обработка закрытия канала на сервере.
        }

        /// <summary>Произошла ошибка канале.</summary>
        /// <param name="eIdSn">Идентификатор устройства.</param>
        /// <param name="clientError">Ошибка.</param>
        private void DoError(string eIdSn, CloudClientErrors clientError)
        {
            // Notifications that arrive after disposal are ignored.
            if (disposed)
                return;

            // Closed is handled before the serial-number check, so it tears down the channel
            // whichever device it names.
            if(clientError == CloudClientErrors.Closed)
            {
                if(log.IsDebugEnabled)
                    log.Debug(this.ChannelIdent + ": Закрытие соединения внутри клиентской библиотеки (ошибка, сокет и др.).");
                // Клиентская библиотека некорректно закрыла свое соединение с сервером.
                this.Close();
                return;
            }

            // Не наш порт.
            if(!string.Equals(this.idSn, eIdSn, StringComparison.Ordinal))
                return;

            // Every case other than Ok closes the channel; Close is idempotent, so repeated
            // notifications are harmless.
            try
            {
                // 2. Выполнение.
                switch(clientError)
                {
                    case CloudClientErrors.ClientOffline:
                        // Устройство оффлайн.
                        this.Close();
                        break;

                    case CloudClientErrors.SendProxyDataError:
                        // Удаленное соединение закрыто.
                        this.Close();
                        break;

                    case CloudClientErrors.Ok:
                        // Это штатно.
                        break;

                    default:
                        // Эти ошибки по-моему не возможны. Но на всякий случай...
                        this.Close();
                        break;
                }
            }
            catch(Exception e)
            {
                // The exception is logged and rethrown to the code that raised the event.
                if(log.IsDebugEnabled)
                    log.Debug(this.ChannelIdent + ": Обработчик сообщений об ошибках от облака.", e);

                throw;
            }
        }

        /// <summary>Создать канал данных.</summary>
        /// <returns>Удалось или нет.</returns>
        private bool CreateProxy()
        {
            this.EnsureThatNotDisposed();

            #region Чистка.
            // Replies left over from an earlier session are discarded, so Read cannot return them
            // for the new proxy channel.
            this.ClearIncome();
            #endregion Чистка.
            
            #region CreateProxy.
            if(log.IsDebugEnabled)
                log.Debug(ChannelIdent + ": Соединяемся с устройством в облачном хранилище…");

            var cloudClient = this.SafeGetClient();
            if(cloudClient == null)
                return false;

            DevCloudClientErrors err;
            var stopwatch = Stopwatch.StartNew();

            var attempts = 0;
            var offlines = 0;
            // With the defaults, a device that keeps answering ClientOffline reaches offlines 6 >
            // 5 on the sixth failure: six CreateProxy calls and five 2000 ms sleeps. Other errors
            // allow up to 31 calls, or fewer once 60 s have elapsed.
            while((err = cloudClient.CreateProxy(this.sn)) != DevCloudClientErrors.Ok && stopwatch.ElapsedMilliseconds < ConnectionParameters.OpenProxyAttemptsTimeout)
            {
                attempts++;
                if(attempts > ConnectionParameters.MaxAttempts)
                    break;
                // The attempt limit is checked before cancellation, so the last failed try breaks
                // out without throwing.
                this.shutdownToken.ThrowIfCancellationRequested();

                if (err == DevCloudClientErrors.ClientOffline)
                    offlines++;

                if(offlines > ConnectionParameters.MaxAttemptsIfClientOffline)
                    break;
                Thread.Sleep(ConnectionParameters.NextAttemptDelay);
            }

            if(err != DevCloudClientErrors.Ok)
            {
                if(log.IsWarnEnabled)
                    log.Warn(this.ChannelIdent + ": Устройство не найдено в облачном хранилище: " + err);
                // Any final error, not only an unknown device, is reported as an invalid serial
                // number.
                this.OpenErrors.Add(new ErrorDescription { FormatString = "@+OpenAdapter.Cloud.InvalidSerialNumber", Parameters = new object[] { this.sn } });
                return false;
            }

            // writeReadDelta0 starts measuring the connection lifetime, which CloseProxy logs.
            if(log.IsDebugEnabled)
                this.writeReadDelta0.Restart();
            #endregion CreateProxy.

            return true;
        }

        /// <summary>Закрыть канал данных.</summary>
        /// <param name="cloudClient">Клиент облака, уже снятый Close с поля devCloudClient.</param>
        private void CloseProxy(IDevCloudClient cloudClient)
        {
            // Dispose calls Close before setting the disposed flag, so the proxy is still closed
            // during disposal.
            if(this.disposed)
                return;

            if(log.IsDebugEnabled)
                this.writeReadDelta0.Stop();

            if(log.IsDebugEnabled)
                log.DebugFormat("{0}: Закрытие соединения. Время жизни соединения: {1:hh\\:mm\\:ss}", this.ChannelIdent, this.writeReadDelta0.Elapsed);

            // The client passed in is used because Close has already set the field to null.
            cloudClient.CloseProxy(this.sn);
        }

        /// <summary>Очистить входные данные.</summary>
        private void ClearIncome()
        {
            // The event is reset only when items are removed; an empty queue already has it reset,
            // given how OnProxyData and TryDequeue maintain it.
            lock(this.incomeHasAnythingSyncObj)
                if(this.income.Count != 0)
                {
                    this.income.Clear();
                    this.incomeHasAnything.Reset();
                }
        }

        /// <summary>Получить входные данные.</summary>
        /// <param name="data">Данные.</param>
        /// <param name="timeout">Таймаут.</param>
        /// <returns>Есть ли данные.</returns>
        private bool TryDequeue(out byte[] data, int timeout = CloudProxy.DefaultNetTimeout)
        {
            // Timeouts between 1 and 4999 ms are raised to 5000 ms; zero and negative values pass
            // through unchanged.
            if(timeout > 0 && timeout < CloudProxy.MinNetTimeout)
                timeout = CloudProxy.MinNetTimeout;

            // Fast path: queued data is returned without waiting, and the event is reset only when
            // the last item is taken.
            lock (this.incomeHasAnythingSyncObj)
                if(this.income.Count != 0)
                {
                    data = this.income.Dequeue();
                    if(this.income.Count == 0)
                        this.incomeHasAnything.Reset();
                    return true;
                }

            // With the queue empty and the channel closed, the call returns at once instead of
            // waiting for the timeout.
            if(!this.IsOpen)
            {
                data = null;
                if(log.IsDebugEnabled)
                    log.Debug(this.ChannelIdent + ": При ожидании ответа соединение закрыто другой стороной.");
                return false;
            }

            if (this.disposed)
            {
                data = null;
                return false;
            }

            // Index 0 is hasErrors and index 1 is incomeHasAnything. WaitAny reports the lowest
            // signalled index, so a close wins over data that arrives at the same time.
            var i = WaitHandle.WaitAny(new WaitHandle[]{ this.hasErrors.WaitHandle, this.incomeHasAnything.WaitHandle, }, timeout);
            if(i == 0 || i == WaitHandle.WaitTimeout)
            {
                if(i == 0)
                    log.Debug(this.ChannelIdent + ": При ожидании ответа соединение закрыто другой стороной.");
                else
                    if(log.IsDebugEnabled)
                        log.DebugFormat("{0}: Истекло время ожидания ответа от устройства {1} мс.", this.ChannelIdent, timeout);

                data = null;
                return false;
            }
            
            // The queue is checked again under the lock because another reader may have taken the
            // item after the wake-up; in that case the result is false.
            lock(this.incomeHasAnythingSyncObj)
                if(this.income.Count != 0)
                {
                    data = this.income.Dequeue();
                    if(this.income.Count == 0)
                        this.incomeHasAnything.Reset();
                    return true;
                }

            data = null;
            return false;
        }

        /// <summary>Проверка, что объект не уничтожен.</summary>
        /// <exception cref="ObjectDisposedException">Объект уже удален.</exception>
        private void EnsureThatNotDisposed()
        {
            // Every public I/O entry point calls this method first.
            if(disposed)
                throw new ObjectDisposedException(nameof(CloudProxy), "CloudProxy для " + this.idSn + " уже уничтожен.");
        }

        /// <summary>Получить клиента или null.</summary>
        private IDevCloudClient SafeGetClient()
        {
            // Callers copy the field into a local, so a concurrent Close that nulls it does not
            // affect a call already in progress.
            this.EnsureThatNotDisposed();
            return this.devCloudClient;
        }

        /// <summary>Связь установлена.</summary>
        /// <returns>Ответ есть или нет.</returns>
        private bool IsConnected()
        {
            this.EnsureThatNotDisposed();

            // Without a completed Open the answer is false, and the client is not queried.
            if(!this.OpenCaused)
                return false;

            var cloudClient = this.SafeGetClient();
            // A missing client counts as not connected.
            return cloudClient?.IsConnected() == true;
        }

        /// <summary>Записать по ключу.</summary>
        /// <param name="serialNumber">s/n устройства.</param>
        /// <param name="key">Ключ для json.</param>
        /// <param name="data">Значение.</param>
        /// <returns>Ok или не ок.</returns>
        public DevCloudClientErrors Set(string serialNumber, string key, string data)
        {
            this.EnsureThatNotDisposed();
            var cloudClient = this.SafeGetClient();
            // Set needs only an assigned client, not an open proxy channel, so it works between
            // client creation in Open and the next Close.
            if(cloudClient == null)
                return DevCloudClientErrors.NotConnected;
            return cloudClient.Set(serialNumber, key, data);
        }

        /// <summary>Получить информацию по ключу.</summary>
        /// <param name="serialNumber">s/n устройства.</param>
        /// <param name="key">Ключ для json.</param>
        /// <param name="data">Значение.</param>
        /// <returns>Ok или не ок.</returns>
        public DevCloudClientErrors TryGet(string serialNumber, string key, out string data)
        {
            this.EnsureThatNotDisposed();
            var cloudClient = this.SafeGetClient();
            // The out value is null whenever NotConnected is returned here.
            if(cloudClient == null)
            {
                data = null;
                return DevCloudClientErrors.NotConnected;
            }
            return cloudClient.TryGet(serialNumber, key, out data);
        }

        /// <summary>Создать устройство ожидания возвращения данных от коммутатора.</summary>
        /// <returns>Создалось устройство или нет.</returns>
        public DevCloudClientErrors CreateWaitProxy()
        {
            this.EnsureThatNotDisposed();
            // The wait proxy is created for the normalized serial number; without a client the
            // result is NotConnected.
            return this.SafeGetClient()?.CreateWaitProxy(this.sn) ?? DevCloudClientErrors.NotConnected;
        }

        /// <summary>Отправить данные.</summary>
        /// <param name="data">Данные.</param>
        /// <returns>Принялись или нет.</returns>
        public DevCloudClientErrors SendData(byte[] data)
        {
            this.EnsureThatNotDisposed();
            // Data goes to the normalized serial number; without a client the result is
            // NotConnected.
            return this.SafeGetClient()?.SendData(this.sn, data) ?? DevCloudClientErrors.NotConnected;
        }

        /// <summary>Финализация.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is suppressed because all cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>Освободить занятые ресурсы.</summary>
        /// <param name="disposing">True - освобождаем управляемые ресурсы.</param>
        private void Dispose(bool disposing)
        {
            // The body runs only on the first call. Close runs while disposed is still false, so
            // it tears down the client and proxy fully.
            if(!disposed)
            {
                if(log.IsDebugEnabled)
                    log.Debug(this.ChannelIdent + ": Финализация соединения.");

                // Закрытие соединения с облаком.
                try
                {
                    this.Close();
                }
                catch(Exception e)
                {
                    if(log.IsDebugEnabled)
                        log.Debug(this.ChannelIdent + ": Ошибка при закрытии соединения с облаком.", e);
                }

                // Закрытие контролов.
                try
                {
                    // The lock keeps a concurrent enqueue or dequeue from running while the queue
                    // is cleared and its event released.
                    lock(this.incomeHasAnythingSyncObj)
                    {
                        // Управляемые ресурсы.
                        this.incomeHasAnything.SafeSafeDispose();
                        income.Clear();
                    }
                }
                catch(Exception e)
                {
                    if(log.IsDebugEnabled)
                        log.Debug(this.ChannelIdent + ": Ошибка при закрытии соединения с облаком.", e);
                }

                // Закрытие контролов.
                try
                {
                    // hasErrors is released last; the OpenCaused setter swallows
                    // ObjectDisposedException if it is used afterwards.
                    this.hasErrors.SafeDispose();
                }
                catch(Exception e)
                {
                    if(log.IsDebugEnabled)
                        log.Debug(this.ChannelIdent + ": Ошибка при закрытии соединения с облаком.", e);
                }
            }
            // From here on IsOpen is false and the public I/O methods throw
            // ObjectDisposedException.
            disposed = true;
        }

        /// <summary>Деструктор.</summary>
        ~CloudProxy()
        {
            // The finalizer runs the same cleanup with disposing set to false.
            this.Dispose(false);
        }

        /// <summary>Логгер.</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>Параметры соединения.</summary>
        public class Parameters
        {
            /// <summary>Таймаут подключения по умолчанию.</summary>
            private const int openProxyAttemptsTimeout = 60000;

            /// <summary>Таймаут команды по умолчанию.</summary>
            private const int commandTimeout = 30000;

            /// <summary>Таймаут между попытками подключения по умолчанию.</summary>
            private const int nextAttemptDelay = 2000;

            /// <summary>Максимальное количество попыток доступа к Cloud.</summary>
            public int MaxAttempts { get; set; } = 30;

            /// <summary>Максимальное количество попыток доступа к Cloud, если он оффлаин.</summary>
            public int MaxAttemptsIfCloudOffline { get; set; } = 5;

            /// <summary>Максимальное количество попыток доступа к устройству Adapter, если он оффлаин.</summary>
            public int MaxAttemptsIfClientOffline { get; set; } = 5;
            
            /// <summary>Таймаут подключения к Cloud (ms), (Def - 60s).</summary>
            public int OpenProxyAttemptsTimeout { get; set; } = Parameters.openProxyAttemptsTimeout;
            
            /// <summary>Таймаут команды (ms), (Def - 30s).</summary>
            public int CommandTimeout { get; set; } = Parameters.commandTimeout;
            
            /// <summary>Задержка между попытками.</summary>
            public int NextAttemptDelay { get; set; } = Parameters.nextAttemptDelay;
        }
    }
}
