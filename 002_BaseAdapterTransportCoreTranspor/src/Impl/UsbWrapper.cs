/*
 * Wraps another channel and reframes each message. On the way out, the first byte is dropped and
 * an XOR checksum byte is added at the end. On the way in, a zero byte is put at the front, the
 * last byte is removed, and that byte is checked against the XOR of the rest. Opening, closing,
 * events and errors go straight to the inner channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Core.SApi;

namespace BaseAdapterTransport.Core.Transport.Impl {
  /// <remarks>
  /// Контрольная сумма в последнем байте вычисляется как XOR всех предыдущих байтов сообщения.
  /// </remarks>
  internal class UsbWrapper: ITransportChannel {
    private bool disposed;

    private ITransportChannel Inner { get; }

    public UsbWrapper( ITransportChannel inner ) {
      Inner = inner ?? throw new ArgumentNullException( nameof(inner) );
    }

    public event EventHandler Opened {
      add => Inner.Opened += value;
      remove => Inner.Opened -= value;
    }

    public string ChannelIdent => Inner.ChannelIdent;

    public bool IsOpen => Inner.IsOpen;

    public ICollection<ErrorDescription> OpenErrors => Inner.OpenErrors;

    public bool Open( CancellationToken cancel ) {
      return Inner.Open( cancel );
    }

    public void Close() {
      Inner.Close();
    }

    public bool Write( byte[] buffer, int timeout = 0 ) {
      return Inner.Write( Reduce( buffer ), timeout );
    }

    public byte[] Read( int timeout = 0 ) {
      return Enlarge( Inner.Read( timeout ) );
    }

    public void CancelIo() {
      Inner.CancelIo();
    }

    public async Task<bool> WriteAsync( byte[] buffer, CancellationToken token ) {
      return await Inner.WriteAsync( Reduce( buffer ), token );
    }

    public async Task<byte[]> ReadAsync( CancellationToken token ) {
      return Enlarge( await Inner.ReadAsync(token) );
    }

    /// <summary>
    /// The output keeps the input length. For {0x00, 0x01, 0x02}, n is 2, the copy gives {0x01,
    /// 0x02}, and the checksum 0x01^0x02 = 0x03 fills the last slot, giving {0x01, 0x02, 0x03}.
    /// Null or empty input gives an empty array.
    /// </summary>
    private static byte[] Reduce( byte[] buffer ) {
      if ( buffer == null || buffer.Length == 0 ) {
        return Array.Empty< byte >();
      }

      int n = buffer.Length - 1;
      var strippedBuffer = new byte[n + 1];

      Array.Copy( buffer, 1, strippedBuffer, 0, n );
      strippedBuffer[n ] = GetXOR( strippedBuffer, n );
      return strippedBuffer;
    }

    /// <summary>
    /// Undoes Reduce: {0x01, 0x02, 0x03} becomes {0x00, 0x01, 0x02}, whose XOR 0x03 matches the
    /// dropped last byte, so that array is returned. The leading zero does not change the XOR. A
    /// mismatch, a null buffer or an empty buffer gives null.
    /// </summary>
    private static byte[] Enlarge( byte[] buffer ) {
      if ( buffer == null || buffer.Length == 0 ) {
        return null;
      }

      var extendBuffer = new byte[buffer.Length + 1];
      extendBuffer[ 0 ] = 0;
      Array.Copy( buffer, 0, extendBuffer, 1, buffer.Length );

      // cut off the control sum
      Array.Resize( ref extendBuffer, extendBuffer.Length - 1 );

      if ( GetXOR( extendBuffer, extendBuffer.Length ) != buffer.Last() ) {
        return null;
      }

      return extendBuffer;
    }

    private static byte GetXOR( IList<byte> data, int size ) {
      byte result = 0;

      for ( var i = 0; i < size; ++i ) {
        result ^= data[ i ];
      }

      return result;
    }

    #region IDisposable Members
    public void Dispose() {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    private void Dispose( bool disposing ) {
      if ( disposed == false ) {
        Inner.SafeSafeDispose();
      }

      // заметим, что объект уже уничтожен
      disposed = true;
    }

    ~UsbWrapper() {
      Dispose( false );
    }
    #endregion
  }
}
