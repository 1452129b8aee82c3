/*
 * Carries bytes over a TCP connection to the host and port of the given Uri. Open repeats TryOpen
 * with a two-second pause until it connects, the attempt count runs out or forty seconds pass.
 * Open also stores its token, so later reads and writes throw once that token is cancelled.
 * TryOpen replaces the TcpClient, waits at most ten seconds for the connect and resets the
 * closedBy flags. IsOpen relies on IsConnected, which checks those flags, closes the socket after
 * sixty seconds without a successful open, read or write, and probes the socket with a zero-byte
 * send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BaseAdapter.Exceptions;
using Core;
using Core.SApi;
using Core.Utils;
using log4net;
using Localization;

namespace BaseAdapterTransport.Core.Transport.Impl {
  public sealed class WebPort : ITransportChannel {
    public const string ID = "IP";

    private static readonly ILog log = LogManager.GetLogger( typeof(WebPort) );


    private readonly Uri? uri;

    private TcpClient? client;

    /// <summary>
    /// Each flag makes IsConnected report false until the next successful TryOpen resets it;
    /// Dispose names the flags that are set in its log.
    /// </summary>
    private volatile bool closedByOtherSide;
    private volatile bool closedByException;
    private volatile bool closedByTimeout;

    /// <summary>
    /// Таймаут неактивности транспорта для закрытия.
    /// </summary>
    private const int inactivityTimeout = 60000;

    /// <remarks>
    /// Используется <see langword="volatile"/>, т.к. читается в <see cref="IsConnected"/> и
    /// пишется в <see cref="TryOpen"/> и <see cref="Write"/>.
    /// </remarks>
    private volatile int lastActivityTicks;

    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private string? channelIdent;

    public event EventHandler? Opened;

    /// <summary>
    /// Built once and cached, in the form "IP: host:port"; TransportCollaborator splits this form
    /// at the first colon and space to pick a password error message.
    /// </summary>
    public string ChannelIdent => channelIdent ??= $"{ID}: {uri.Host}:{uri.Port}";

    public bool IsOpen => !disposed && IsConnected();

    public ICollection<ErrorDescription> OpenErrors { get; } = new List<ErrorDescription>();

    private CancellationToken shutdownToken = CancellationToken.None;

    private bool disposed;

    private static class OpenParameters {
      /// <summary>
      /// 40000 ms divided by 2000 ms gives 20 attempts. Each connect may wait up to ten seconds, so
      /// the elapsed-time check in Open usually ends the loop first.
      /// </summary>
      public static int MaxAttempts => (int) OpenAttemptsTimeout.TotalMilliseconds/NextAttemptDelay;

      public static TimeSpan OpenAttemptsTimeout { get; } = TimeSpan.FromSeconds( 40 );

      public static TimeSpan ConnectTimeout { get; } = TimeSpan.FromSeconds( 10 );

      public const int NextAttemptDelay = 2000;
      public const int ReadTimeout = 40000;
      public const int WriteTimeout = 40000;
    }

    public WebPort( Uri? uri ) {
      this.uri = uri ?? throw new ArgumentNullException(nameof( uri) );
    }

    /// <summary>
    /// The token is kept in shutdownToken for the read and write methods. When the loop ends
    /// without a connection, an unavailable error with host and port is added and false is
    /// returned. On cancellation, a cancel error with the channel ident is added and the exception
    /// is rethrown. The next TryOpen that does not find a live socket clears these errors.
    /// </summary>
    public bool Open( CancellationToken cancel ) {
      shutdownToken = cancel;
      try {
        var sw = Stopwatch.StartNew();
        for ( var i = 0; i < OpenParameters.MaxAttempts; ++i ) {
          shutdownToken.ThrowIfCancellationRequested();

          if ( TryOpen( shutdownToken ) ) {
            log.Debug( ChannelIdent + ": Успешное подключение." );
            return true;
          }

          shutdownToken.ThrowIfCancellationRequested();

          // Example: four attempts that each run to the ten-second connect limit, plus three
          // two-second pauses, take 46 seconds, so the loop stops after the fourth attempt.
          if ( sw.Elapsed > OpenParameters.OpenAttemptsTimeout ) {
            log.Debug( ChannelIdent + ": Неудачная попытка открытия, тайм-аут" );
            break;
          }

          Thread.Sleep( OpenParameters.NextAttemptDelay );
        }

        shutdownToken.ThrowIfCancellationRequested();

        OpenErrors.Add( new ErrorDescription { FormatString = "@+OpenAdapter.DirectIP.Unavailable", Parameters = new object[] { uri.Host, uri.Port }, } );
        return false;
      }
      catch ( OperationCanceledException ) {
        OpenErrors.Add( new ErrorDescription { FormatString = "@+Отмена", Parameters = new object[] { ChannelIdent }, } );
        throw;
      }
    }


    private bool TryOpen( CancellationToken cancel ) {
      // A live connection is kept. IsConnected can itself close an idle socket at this point, and
      // in that case a new client is made.
      if ( IsConnected() ) {
        return true;
      }

      Check.RequireNotNull( uri );

      OpenErrors.Clear();
      lastActivityTicks = Environment.TickCount;

      try {
        // The old client, whether connected or not, is closed before a new one replaces it.
        Close();

        log.Debug( ChannelIdent + ": Подключение…" );
        client = new TcpClient();

        Task connect = client.ConnectAsync( uri.Host, uri.Port );

        // Раз TcpClient нам не позволяет эффективно! дергать его методы так, чтобы видеть результат их выполнения и можно было завершать выполнение (таймаутом или в случае провала)
        // приходится городить ожидание результата через Task, да ещё и так… корявенько, что теперь вываливаются иногда такие исключения, но к ним мы готовы :)
        try {
          // The connect task races against a signal that fires when either the caller's token or a
          // ten-second timer is cancelled; if the signal wins, OperationCanceledException is
          // thrown inside the task. Wait also gives up after ten seconds without throwing. The
          // task is started with the caller's token, so a token that is already cancelled makes
          // Wait throw.
          Task.Run( async () => {
            using var timeout = new CancellationTokenSource( OpenParameters.ConnectTimeout );
            using var cts = CancellationTokenSource.CreateLinkedTokenSource( cancel, timeout.Token );

            var cancelTcs = new TaskCompletionSource<bool>();
            using (cts.Token.Register(s => ((TaskCompletionSource<bool>) s!).TrySetResult( true ), cancelTcs )) {
              if ( connect != await Task.WhenAny( connect, cancelTcs.Task ) ) throw new OperationCanceledException();
            }

            await connect;
          }, cancel ).Wait( OpenParameters.ConnectTimeout );
        }
        catch (AggregateException e) {
          // A single inner exception is rethrown as itself with its original stack. That
          // exception, a cancellation included, then lands in the outer catch, which logs, closes
          // the client and returns false; Open sees the cancellation at its next token check.
          var innerExceptions = e.Flatten();
          if ( innerExceptions.InnerExceptions.Count != 1 ) throw;
          ExceptionDispatchInfo.Capture( innerExceptions.InnerExceptions[ 0 ] ).Throw();
        }

        // Covers a Wait that ran out before the connect finished; the unfinished client is left
        // for the next Close.
        if ( !connect.IsCompleted  || client is not { Connected: true } ) {
          return false;
        }

        NetworkStream? stream = client.GetStream();
        // These limits apply to the blocking Read and Write on the stream; the async calls depend
        // on their tokens instead.
        stream.ReadTimeout = OpenParameters.ReadTimeout;
        stream.WriteTimeout = OpenParameters.WriteTimeout;

        lastActivityTicks = Environment.TickCount;
        // Clearing the flags lets IsConnected report true for the new client.
        closedByOtherSide = false;
        closedByTimeout = false;
        closedByException = false;

        return true;
      }
      catch ( Exception ex ) {
        log.Debug( ChannelIdent + ": " + LocID.Localize( "@+TR.Err.ConnectException" ) + ".", ex );
        Close();
      }

      return false;
    }

    public void Close() {
      Check.RequireNotNull( uri );

      // IsConnected is not asked here: after an idle timeout it is already false, and the socket
      // must still be closed. So must one whose connect failed or timed out, or that an error
      // left not Connected, before TryOpen replaces it.
      if ( client?.Client != null ) {
        try {
          if ( client.Connected ) {
            log.Debug( ChannelIdent + ": Закрытие канала связи…" );
          }
          client.Close();
        } catch ( Exception ex ) {
          log.Debug( ChannelIdent + ": Исключение при закрытии соединения.", ex );
        }
      }
    }

    /// <summary>
    /// A null buffer gives false, and a cancelled stored token throws before the try. A send
    /// failure is logged and gives false. Only the first failure since the last successful TryOpen
    /// closes the client; later failures only keep closedByException set.
    /// </summary>
    public bool Write( byte[]? buffer, int timeout = 0 ) {
      if ( buffer == null ) {
        return false;
      }

      shutdownToken.ThrowIfCancellationRequested();

      try {
        log.Debug( ChannelIdent + ": Отправка данных: " + Arrays.ArrayToString( buffer ) + "." );

        client!.GetStream().Write( buffer, 0, buffer.Length );
        lastActivityTicks = Environment.TickCount;
        return true;
      }
      catch ( Exception ex ) {
        log.Debug( ChannelIdent + ": Не удалось отправить данные: " + Arrays.ArrayToString( buffer ) + ".", ex );
        if ( closedByException == false ) {
          log.Debug( ChannelIdent + ": Закрытие соединения по исключению." );
          Close();
        }

        closedByException = true;
      }

      return false;
    }

    public byte[]? Read( int timeout = 0 ) {
      shutdownToken.ThrowIfCancellationRequested();

      try {
        var buffer = new byte[100];

        // Reads at most 100 bytes per call, so a longer message arrives over several reads, and
        // the array is cut to the count actually read. A count of zero means the peer closed the
        // connection, so the client is closed and null is returned.
        int bytesRead = client!.GetStream().Read( buffer, 0, buffer.Length );

        // Обрезаем ненужные байты.
        Array.Resize( ref buffer, bytesRead );

        if ( bytesRead == 0 ) {
          log.Debug( ChannelIdent + ": Закрытие соединения другой стороной." );
          Close();
          closedByOtherSide = true;
          return null;
        }

        log.Debug( ChannelIdent + ": Приняты данные: " + Arrays.ArrayToString( buffer ) + "." );
        lastActivityTicks = Environment.TickCount;
        return buffer;
      }
      catch ( Exception ex ) {
        log.Debug( ChannelIdent + ": Не удалось прочитать данные.", ex );
        if ( closedByException == false ) {
          log.Debug( ChannelIdent + ": Закрытие соединения по исключению." );
          Close();
        }

        closedByException = true;
      }

      return null;
    }

    public void CancelIo() {
      Close();
    }

    /// <summary>
    /// Unlike Write, this passes stream exceptions to the caller and sets no closedBy flag; when it
    /// completes it returns true.
    /// </summary>
    public async Task<bool> WriteAsync( byte[] buffer, CancellationToken token ) {
      shutdownToken.ThrowIfCancellationRequested();

      await client!.GetStream().WriteAsync( buffer, 0, buffer.Length, token ).ConfigureAwait( false );
      lastActivityTicks = Environment.TickCount;

      return true;
    }

    /// <summary>
    /// Uses the same 100-byte limit and zero-count handling as Read, but leaves errors to the
    /// caller.
    /// </summary>
    public async Task<byte[]?> ReadAsync( CancellationToken token ) {
      shutdownToken.ThrowIfCancellationRequested();

      var buffer = new byte[100];
      int bytesRead = await client!.GetStream().ReadAsync( buffer, 0, buffer.Length, token ).ConfigureAwait( false );

      if ( bytesRead == 0 ) {
        log.Debug( ChannelIdent + ": Закрытие соединения другой стороной." );
        Close();
        closedByOtherSide = true;
        return null;
      }

      // Обрезаем ненужные байты.
      Array.Resize( ref buffer, bytesRead );
      lastActivityTicks = Environment.TickCount;

      return buffer;
    }

    #region IDisposable Members
    public void Dispose() {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// With debug logging on, the log names each closedBy flag that is set, or "Normal" if none is.
    /// Only an explicit Dispose closes the client; the finalizer path only logs.
    /// </summary>
    private void Dispose( bool disposing ) {
      if ( !disposed ) {
        if ( log.IsDebugEnabled ) {
          var sb = new List<string>();
          if ( closedByException ) {
            sb.Add( "Exception" );
          }

          if ( closedByOtherSide ) {
            sb.Add( "OtherSide" );
          }

          if ( closedByTimeout ) {
            sb.Add( "Timeout" );
          }

          if ( sb.Count == 0 ) {
            sb.Add( "Normal" );
          }

          log.Debug( ChannelIdent + ": Финализация. Статус ошибок при закрытии: " + DelimiterSeparatedString.Get( sb ) + "." );
        }

        if ( disposing ) {
          Close();
        }
      }

      disposed = true;
    }


    ~WebPort() {
      Dispose( false );
    }
    #endregion

    private bool IsConnected() {
      var socket = client?.Client;
      if ( socket is not { Connected: true } ||
           closedByOtherSide ||
           closedByException ||
           closedByTimeout ) {
        return false;
      }

      // Sixty seconds after the last open, read or write, the connection is closed here, so simply
      // reading IsOpen can close an idle socket.
      int remainderInterval = TicksInterval.GetRemainderInterval( lastActivityTicks, inactivityTimeout );
      if ( remainderInterval <= 0 ) {
        closedByTimeout = true;
        log.Debug( ChannelIdent + ": Закрытие соединения по истечению предельного времени отсутствия активности." );
        Close();
        return false;
      }

      // The probe sends zero bytes in non-blocking mode. On success the result is the socket's
      // Connected state; a SocketException with native code 10035 still counts as connected, and
      // any other code counts as not connected. The old blocking mode is restored in finally.
      bool oldBlockingState = socket.Blocking;
      try {
        socket.Blocking = false;

        var buffer = new byte[1];
        socket.Send( buffer, 0, SocketFlags.None );

        return socket.Connected;

      } catch ( SocketException ex ) {
        return ex.NativeErrorCode == 10035;

      } finally {
        socket.Blocking = oldBlockingState;
      }
    }
  }
}
