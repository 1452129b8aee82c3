/*
 * Combines several transport channels behind one ITransportChannel and routes all I/O through
 * whichever child managed to open. Children are registered with AddTransport. Open tries them from
 * the last added to the first, keeps the first one that opens as the current transport and then
 * raises Opened. Write and WriteAsync reopen through EnsureHasOpenedTransport, using the token of
 * the source passed to the constructor, while Read and ReadAsync only use a child that is already
 * open. OpenErrors gathers the errors of every child, and Dispose closes the current child and
 * disposes all of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BaseAdapter.Exceptions;
using Core;
using Core.SApi;
using log4net;

namespace BaseAdapterTransport.Core.Transport.Impl {
  public class TransportCollaborator: ITransportChannel {
    private static readonly ILog log = LogManager.GetLogger( MethodInfo.GetCurrentMethod()?.DeclaringType );

    public event EventHandler? Opened;

    /// <summary>
    /// Содержит транспорты в порядке реализации прокси-транспорта
    /// </summary>
    private readonly IList< ITransportChannel > children = new List< ITransportChannel >();
    /// <summary>
    /// Holds the child chosen by the last successful Open and receives every delegated I/O call; it
    /// is null before Open, after Close and after a failed Open.
    /// </summary>
    private ITransportChannel? currentTransport;
    private volatile bool disposed;

    public string ChannelIdent => currentTransport?.ChannelIdent ?? "<нет активного транспорта>";

    public bool IsOpen => currentTransport?.IsOpen ?? false;

    public ICollection<ErrorDescription> OpenErrors {
      get {
        // Собираем ошибки со всех транспортов.
        var result = new List<ErrorDescription>();
        foreach ( ITransportChannel transport in children ) {
          result.AddRange( transport.OpenErrors );
        }
        // Builds a new read-only copy on every get, with the errors of all children, opened or
        // not, in the order they were added.
        return new ReadOnlyCollection<ErrorDescription>( result );
      }
    }

    private CancellationTokenSource OpenCancelCts { get; }

    public int Count => children.Count;

    /// <summary>
    /// The source is kept for reopens started by Write and WriteAsync; once it is cancelled those
    /// calls throw OperationCanceledException instead of reopening.
    /// </summary>
    public TransportCollaborator( CancellationTokenSource openCancelCts ) {
      OpenCancelCts = openCancelCts ?? throw new ArgumentNullException(nameof(openCancelCts));
    }

    public void AddTransport( ITransportChannel transport ) {
      if ( transport == null ) {
        throw new ArgumentNullException( nameof(transport) );
      }

      // Forwards each child's Opened with the child as sender, so one successful Open can raise
      // Opened twice: once from the child if it raises it, and once from this object at the end of
      // Open.
      transport.Opened += ( sender, args ) => Opened?.Invoke( sender, args );
      children.Add( transport );
    }

    /// <summary>
    /// Открывает доступный транспорт и запоминает его.
    /// </summary>
    /// <returns><see langword="true" />, если канал открыт.</returns>
    public bool Open( CancellationToken cancel ) {
      // With no children Open throws OpenAdapterException, which EnsureHasOpenedTransport turns
      // into false.
      if ( !children.Any() ) {
        throw new OpenAdapterException( "Нет транспорта для взаимодействия с устройством" );
      }

      if ( currentTransport is { IsOpen: true } ) {
        return true;
      }

      // A current child that is set but no longer open is closed and forgotten before a new search
      // starts.
      EnsureCloseTransport();

      // Reverse here is the LINQ extension over IList, so the stored order does not change. The
      // last added child is tried first, and FirstOrDefault stops at the first child whose Open
      // returns true, so the rest are never opened. If none succeeds, the null result becomes
      // OpenAdapterException and the current child stays null.
      currentTransport = children.Reverse().FirstOrDefault( transportChannel => {
        if ( transportChannel == null ) {
          return false;
        }

        try {
          if ( log.IsDebugEnabled ) {
            log.Debug( "Транспорт " + transportChannel.ChannelIdent + ": Пробуем открыть открыть транспорт активный в конф. (по цепочке USB -> DirectIP -> TelvanorDevCloud)." );
          }

          bool result = transportChannel.Open( cancel );

          if ( log.IsDebugEnabled ) {
            log.Debug( "Транспорт " + transportChannel.ChannelIdent + ": " + ( result ? "открыт успешно" : "нет связи с устройством по транспорту" ) + "." );
          }

          // A wrong-password error is rewritten in the child's own error object, so OpenErrors
          // shows the new form later. For an ident like "IP: host:port", group 1 is "IP" and group
          // 2 is "host:port"; group 2 becomes the parameter and the format gets the IP or cloud
          // variant. Any other prefix keeps the old format but still gets the new parameter.
          ErrorDescription? passError = transportChannel.OpenErrors.FirstOrDefault( p => p.FormatString.Equals( "@+OpenAdapter.InvalidPassword" ) );
          if ( passError != null ) {
            // префикс в названии транспорта, определяем его, меняем string согласно и подставляем параметры.
            Match matchArs = Regex.Match( transportChannel.ChannelIdent, @"^(\w+):\s(.+)", RegexOptions.Compiled );
            if ( matchArs.Success ) {
              passError.Parameters = new object[] { matchArs.Groups[ 2 ].Value, };
              switch ( matchArs.Groups[ 1 ].Value ) {
                case WebPort.ID:
                  passError.FormatString = "@+OpenAdapter.InvalidPassword_IP";
                  break;

                case "TelvanorDevCloud":
                  passError.FormatString = "@+OpenAdapter.InvalidPassword_Cloud";
                  break;
              }
            }
          }

          return result;
        }
        catch ( OperationCanceledException )
        {
          // Cancellation does not count as a failed child: it leaves FirstOrDefault and Open, and
          // no further children are tried.
          log.Info( $"Получен сигнал завершения работы адаптера" );
          throw;
        }
        catch ( Exception ) {
          // Any other exception from a child is only logged at debug level and counts as a failed
          // open, so the search goes on to the next child.
          if ( log.IsDebugEnabled ) {
            log.Debug( "Транспорт " + transportChannel.ChannelIdent + ": нет связи с устройством по транспорту (исключение при открытии)." );
          }
        }

        return false;
      } ) ?? throw new OpenAdapterException( "Не удалось открыть соединение с устройством" );

      log.Debug( "Транспорт " + ChannelIdent + ": выбран в качестве активного для коммуникации." );
      Opened?.Invoke( this, EventArgs.Empty );
      return true;
    }

    public void Close() {
      if ( currentTransport != null ) {
        currentTransport.Close();
        currentTransport = null;
      }
    }

    /// <summary>
    /// Записывает данные по активному транспорту. При необходимости переоткрывает его.
    /// </summary>
    /// <param name="buffer">Буфер с данными.</param>
    /// <param name="timeout">Таймаут на запись.</param>
    /// <returns><see langword="true" />, если запись прошла успешно.</returns>
    public bool Write( byte[] buffer, int timeout = 0 ) {
      // The child is written to only if one is open or can be reopened; otherwise the result is
      // false.
      return EnsureHasOpenedTransport( true ) && ( currentTransport?.Write( buffer, timeout ) ?? false );
    }

    /// <summary>
    /// Читает данные с активного транспорта.
    /// </summary>
    /// <param name="timeout">Таймаут на чтение.</param>
    /// <returns>Массив с прочитанными байтами или <see langword="null" />, если данные не были прочитаны.</returns>
    public byte[]? Read( int timeout = 0 ) {
      // Reading never reopens a child: with no open child the result is null.
      return EnsureHasOpenedTransport( false ) ? currentTransport?.Read( timeout ) : null;
    }

    public void CancelIo() {
      currentTransport?.CancelIo();
    }

    public async Task<bool> WriteAsync( byte[] buffer, CancellationToken token ) {
      bool result = EnsureHasOpenedTransport( true );

      if ( result ) {
        result = await currentTransport.WriteAsync( buffer, token ).ConfigureAwait( false );
      }

      return result;
    }

    public async Task<byte[]?> ReadAsync( CancellationToken token ) {
      return EnsureHasOpenedTransport( false ) ? await currentTransport.ReadAsync( token ).ConfigureAwait( false ) : null;
    }

    /// <summary>
    /// Returns false when the object is disposed, when the channel is closed and no reopen is asked
    /// for, or when the reopen fails with OpenAdapterException. If the constructor's source is
    /// cancelled, ThrowIfCancellationRequested throws OperationCanceledException; it is not caught
    /// here and reaches the caller of Write or WriteAsync.
    /// </summary>
    private bool EnsureHasOpenedTransport( bool reopenIfNeed ) {
      if ( disposed ) {
        // транспорт уничтожен, ессно, мы не можем ничего с транспортом сделать.
        return false;
      }

      if ( !IsOpen ) {
        if ( !reopenIfNeed ) {
          return false;
        }

        try {
          OpenCancelCts!.Token.ThrowIfCancellationRequested();
          
          if ( !Open( OpenCancelCts.Token ) ) {
            return false;
          }
        }
        catch ( OpenAdapterException ) {
          return false;
        }
      }

      return true;
    }

    private void EnsureCloseTransport() {
      if ( currentTransport is { IsOpen: true } ) {
        log.Debug( "Закрываем активный транспорт…" );
        currentTransport.Close();
      }

      currentTransport = null;
    }

    #region IDisposable Members
    public void Dispose() {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Runs in full on both paths, including from the finalizer: the current child is closed and
    /// every child disposed, and exceptions are only logged. The disposed flag is set even if a
    /// step failed, so I/O afterwards returns false or null.
    /// </summary>
    private void Dispose( bool disposing ) {
      if ( !disposed ) {
        try {
          Close();
        } catch ( Exception ex ) {
          log.Debug( "Транспорт " + ChannelIdent + ": Исключение при закрытии активного транспорта.", ex );
        }

        try {
          foreach ( ITransportChannel transport in children ) {
            transport.Dispose();
          }

          children.Clear();
        } catch ( Exception ex ) {
          log.Debug( "Транспорт " + ChannelIdent + ": Исключение при финализации транспортов.", ex );
        }
      }

      // заметим, что объект уже уничтожен
      disposed = true;
    }


    ~TransportCollaborator() {
      Dispose( false );
    }
    #endregion
  }
}
