using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using BaseAdapter.Exceptions;
using Core;
using Core.Adapters;
using Core.SApi;
using log4net;
using ITransport = BaseAdapterTransport.Core.Transport.ITransportChannel;

namespace BaseAdapterTransport.Core.Transport.Impl {
  /// <remarks>
  /// Обертка должна автоматически переоткрывать транспорт. Например, бывает:
  /// 1) открывается адаптер и устанавливает, что транспорт активен для обмена
  /// 2) через несколько секунд принудительно выводится из конфигурации
  /// 3) пытается начать обмен и не может переоткрыть транспорт.
  /// </remarks>
  public class TransportHolder: ITransportHolder {
    /// <summary>
    /// Блокировка доступа к вложенному транспорту.
    /// </summary>
    private readonly ReaderWriterLockSlim nestedTransportReadWriteLock;

    /// <summary>
    /// Вложенный транспорт.
    /// </summary>
    private readonly ITransportChannel nestedTransport;

    /// <summary>
    /// Таймер проверки активности.
    /// </summary>
    private readonly System.Timers.Timer checkActivityTimer;

    /// <summary>
    /// Критическая ли секция для вызова таймера.
    /// </summary>
    private readonly InvokingBarrier inTimer = new InvokingBarrier();

    /// <summary>
    /// Время последней активности транспорта в тиках.
    /// </summary>
    /// <remarks>
    /// Используется <see langword="volatile"/>, т.к. читается в <see cref="CheckActivityTimerOnElapsed"/>
    /// и пишется в <see cref="Open"/> и в операциях чтения и записи.
    /// </remarks>
    private volatile int lastActivityTicks;

    /// <summary>
    /// Флаг, что транспорт закрыт по неактивности.
    /// </summary>
    /// <remarks>
    /// Используется <see langword="volatile"/>, т.к. читается и пишется в <see cref="CheckActivityTimerOnElapsed"/>,
    /// а также пишется в <see cref="Open"/>.
    /// </remarks>
    private volatile bool closedByTimeout;
    private volatile bool disposed;

    /// <summary>
    /// Таймаут неактивности транспорта для закрытия вложенного транспорта.
    /// </summary>
    private const int defaultInactivityTimeout = 60000;

    /// <summary>
    /// Частота проверки, не истек ли таймаут в <see cref="defaultInactivityTimeout"/>.
    /// </summary>
    private const int defaultCheckActivityPeriod = 31000;

    /// <summary>
    /// Таймаут неактивности транспорта для закрытия.
    /// </summary>
    private volatile int inactivityTimeout = defaultInactivityTimeout;

    /// <summary>
    /// Периодичность проверки, не истек ли таймаут в <see cref="inactivityTimeout"/>, в миллисекундах.
    /// </summary>
    private volatile int checkActivityPeriod = 5000;

    private static readonly ILog log = LogManager.GetLogger( MethodInfo.GetCurrentMethod()?.DeclaringType );

    /// <summary>
    /// Wraps a channel so that it is closed after inactivityTimeout ms without a successful read or
    /// write, and reopened by the next Open. Both values must be positive. With the defaults, an
    /// idle link is closed at the latest about 60000 + 31000 = 91000 ms after its last activity,
    /// because the check runs only every 31000 ms.
    /// </summary>
    public TransportHolder( ITransportChannel nestedTransport, int inactivityTimeout = defaultInactivityTimeout,
                            int checkActivityPeriod = defaultCheckActivityPeriod ) {
      if ( inactivityTimeout <= 0 ) {
        throw new ArgumentOutOfRangeException( nameof(inactivityTimeout) );
      }

      if ( checkActivityPeriod <= 0 ) {
        throw new ArgumentOutOfRangeException( nameof(checkActivityPeriod) );
      }

      this.nestedTransport = nestedTransport ?? throw new ArgumentNullException( nameof(nestedTransport) );
      this.inactivityTimeout = inactivityTimeout;
      this.checkActivityPeriod = checkActivityPeriod;


      nestedTransportReadWriteLock = new ReaderWriterLockSlim();
      // The timer is created stopped. Open starts it and the timeout path disables it, so no check
      // runs before the first Open.
      checkActivityTimer = new System.Timers.Timer(this.checkActivityPeriod);
      checkActivityTimer.Elapsed += CheckActivityTimerOnElapsed;
    }


    #region ITransport Members

    /// <summary>
    /// Subscriptions go straight to the nested channel, so the sender is whatever the nested
    /// channel passes.
    /// </summary>
    public event EventHandler Opened {
      add => nestedTransport.Opened += value;
      remove => nestedTransport.Opened -= value;
    }

    public string ChannelIdent => nestedTransport.ChannelIdent;

    public bool IsOpen => nestedTransport.IsOpen;

    public TransportType EnabledTransport { get; set; }

    public System.Collections.Generic.ICollection<ErrorDescription> OpenErrors => nestedTransport.OpenErrors;

    /// <summary>
    /// The upgradeable lock lets the IsOpen check run alongside reads and writes. Only when a
    /// reopen is needed does it upgrade to the write lock, which waits for running reads and writes
    /// to finish. Only one thread can hold the upgradeable lock, so two concurrent Open calls
    /// cannot both reopen.
    /// </summary>
    public bool Open( CancellationToken cancel ) {
      Check.InvariantNotNull( nestedTransport, "Нет транспорта для взаимодействия с устройством" );


      //давай заблокируем в режиме апгрейд, т.е. чтоб никакой записи не было,
      //и все чтения моментом завершив это все прекращались и ждали завершения записи
      //но блокировка не будет, пока мы все равно захотим писать
      nestedTransportReadWriteLock.EnterUpgradeableReadLock();
      try {
        if ( nestedTransport.IsOpen ) {
          return true;
        }

        //даем сразу монопольный доступ
        nestedTransportReadWriteLock.EnterWriteLock();
        try {
          // Clears any leftover state, including a link closed by the timeout, before opening
          // again. Errors here are only logged.
          EnsureCloseTransport();

          try {
            // Activity time and flag are reset before the timer starts. Otherwise the first tick
            // could see the old timestamp or the old flag and then close or skip the fresh link.
            lastActivityTicks = Environment.TickCount;
            closedByTimeout = false;
            checkActivityTimer.Start();

            return nestedTransport.Open( cancel );
          } catch ( OpenAdapterException ) {
            // OpenAdapterException means the link could not be opened and becomes false. Any other
            // exception, cancellation included, reaches the caller.
            return false;
          }
        } finally {
          nestedTransportReadWriteLock.ExitWriteLock();
        }
      } finally {
        nestedTransportReadWriteLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// The write lock keeps closing from overlapping a synchronous read or write. The timer stops
    /// first so it does not try to close the link again.
    /// </summary>
    public void Close() {
      try {
        nestedTransportReadWriteLock.EnterWriteLock();

        checkActivityTimer.Stop();
        nestedTransport.Close();
      } finally {
        nestedTransportReadWriteLock.ExitWriteLock();
      }
    }

    /// <summary>
    /// Reads and writes share the read lock. They may run in parallel with each other but never
    /// with Open, Close or the timeout close. After disposal this returns false without touching
    /// the nested channel.
    /// </summary>
    public bool Write( byte[] buffer, int timeout = 0 ) {
      if (IsDisposed()) return false;

      try {
        nestedTransportReadWriteLock.EnterReadLock();

        bool result = nestedTransport.Write( buffer, timeout );
        // Only a successful write counts as activity, so failed writes do not hold off the
        // inactivity timeout.
        if ( result ) {
          lastActivityTicks = Environment.TickCount;
        }

        return result;
      } finally {
        nestedTransportReadWriteLock.ExitReadLock();
      }
    }

    public byte[] Read( int timeout = 0 ) {
      if (IsDisposed()) return null;

      try {
        nestedTransportReadWriteLock.EnterReadLock();

        byte[] result = nestedTransport.Read( timeout );
        if ( result != null ) {
          lastActivityTicks = Environment.TickCount;
        }

        return result;
      } finally {
        nestedTransportReadWriteLock.ExitReadLock();
      }
    }

    /// <summary>
    /// The read lock guards only fetching the reference. ReaderWriterLockSlim is bound to the
    /// thread that entered it, so it cannot be held across an await in the async methods.
    /// </summary>
    private ITransport GetTransport() {
      try {
        nestedTransportReadWriteLock.EnterReadLock();

        return nestedTransport;
      }
      finally {
        nestedTransportReadWriteLock.ExitReadLock();
      }
    }

    public async Task<bool> WriteAsync( byte[] buffer, CancellationToken token ) {
      if (IsDisposed()) return false;

      bool result = await GetTransport().WriteAsync( buffer, token ).ConfigureAwait( false );
      if ( result ) {
        lastActivityTicks = Environment.TickCount;
      }

      return result;
    }

    public void CancelIo() {
      nestedTransport.CancelIo();
    }

    public async Task<byte[]> ReadAsync( CancellationToken token ) {
      if (IsDisposed()) return null;

      byte[] result = await GetTransport().ReadAsync( token ).ConfigureAwait( false );
      if ( result != null ) {
        lastActivityTicks = Environment.TickCount;
      }

      return result;
    }

    private bool IsDisposed() {
      return disposed ? true : false;
    }
    #endregion

    #region Private area
    #region Methods
    private void EnsureCloseTransport() {
      try {
        nestedTransport.Close();
      } catch ( Exception ex ) {
        log.Debug( nestedTransport.ChannelIdent + ": Исключение при закрытии.", ex );
      }
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on pool threads, so a callback queued before Stop, or
    /// before the previous tick finished, can still arrive. The Enabled check and the barrier drop
    /// such calls.
    /// </summary>
    private void CheckActivityTimerOnElapsed( object sender, ElapsedEventArgs e ) {
      if ( checkActivityTimer.Enabled == false ) {
        return;
      }

      if ( !inTimer.TryBeginInvoking() ) {
        return;
      }

      try {
        // Once the link is closed by timeout, further ticks do nothing until Open clears the flag.
        if ( closedByTimeout ) {
          return;
        }

        // A remainder of zero or less means inactivityTimeout has passed since lastActivityTicks.
        int interval = TicksInterval.GetRemainderInterval( lastActivityTicks, inactivityTimeout );
        if ( interval <= 0 ) {
          try {
            nestedTransportReadWriteLock.EnterWriteLock();
            {

              // Checked again under the write lock, because another tick, Open or a read or write
              // may have changed the flag or the activity time while this tick waited.
              if ( closedByTimeout || TicksInterval.GetRemainderInterval( lastActivityTicks, inactivityTimeout ) > 0 ) {
                return;
              }

              if ( nestedTransport.IsOpen ) {
                log.Debug( $"{nestedTransport.ChannelIdent}: закрыт по неактивности в течении {inactivityTimeout / 1000} секунд." );
              }

              closedByTimeout = true;
              // The timer stays disabled until the next Open, so a link closed for inactivity
              // causes no further ticks.
              checkActivityTimer.Enabled = false;
              EnsureCloseTransport();
            }
          } finally {
            nestedTransportReadWriteLock.ExitWriteLock();
          }
        }
      } finally {
        inTimer.EndInvoking();
      }
    }
    #endregion

    #region IDisposable Members
    public void Dispose() {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// The lock is disposed only on the Dispose() path. The finalizer path still releases the timer
    /// and closes and disposes the nested channel. Each step is wrapped so that a failure in one
    /// does not prevent the next.
    /// </summary>
    private void Dispose( bool disposing ) {
      if ( disposed == false ) {
        if ( disposing ) {
          try {
            nestedTransportReadWriteLock.Dispose();
          } catch ( Exception ex ) {
            log.Debug( nestedTransport.ChannelIdent + ": Ошибка при освобождении ресурсов.", ex );
          }
        }

        checkActivityTimer.Elapsed -= CheckActivityTimerOnElapsed;
        checkActivityTimer.Dispose();

        try {
          EnsureCloseTransport();
        } catch ( Exception ex ) {
          log.Debug( nestedTransport.ChannelIdent + ": Исключение при закрытии транспорта.", ex );
        }

        try {
          nestedTransport.Dispose();
        } catch ( Exception ex ) {
          log.Debug( nestedTransport.ChannelIdent + ": Исключение при финализации вложенного транспорта.", ex );
        }
      }

      // заметим, что объект уже уничтожен
      disposed = true;
    }


    ~TransportHolder() {
      Dispose( false );
    }
    #endregion
    #endregion
  }

}
