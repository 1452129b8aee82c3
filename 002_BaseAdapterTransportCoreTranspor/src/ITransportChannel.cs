using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core;
using BaseAdapterTransport.Core.Transport;
using BaseAdapterTransport.Core.Transport.Impl;
using Core.Adapters;
using Core.SApi;
using HidSharp;
using IHidTransport = BaseAdapterTransport.Core.Transport.IHidTransport;
using ITransport = BaseAdapterTransport.Core.Transport.ITransportChannel;
using ITransportHolder = BaseAdapterTransport.Core.Transport.ITransportHolder;

namespace BaseAdapterTransport.Core.Transport {
  public interface ITransportChannelFactory {
    /// <summary>
    /// Returns the channel wrapped in a holder. hidInformation is nullable, so callers must handle
    /// null.
    /// </summary>
    ITransportHolder CreateTransportChannel( string adapterName, AdapterDescription description, out IHidInformation? hidInformation );
  }

  public interface ITransportHolder: ITransportChannel {
    /// <summary>
    /// Read-only here; TransportHolder adds a public setter.
    /// </summary>
    TransportType EnabledTransport { get; }
  }

  /// <summary>
  /// Интерфейс транспорта для взаимодействия с устройствами.
  /// </summary>
  public interface ITransportChannel: IDisposable {
    /// <summary>
    /// Возникает после успешного открытия транспорта.
    /// </summary>
    event EventHandler Opened;

    /// <summary>
    /// Получает идентификатор канала связи.
    /// </summary>
    string ChannelIdent { get; }

    /// <summary>
    /// Получает значение, открыт ли канал связи.
    /// </summary>
    bool IsOpen { get; }

    /// <summary>
    /// Errors collected while opening. WebPort clears them at each connect attempt, and
    /// TransportCollaborator returns a read-only copy gathered from all children.
    /// </summary>
    ICollection<ErrorDescription> OpenErrors { get; }

    /// <summary>
    /// Открывает транспорт.
    /// </summary>
    /// <returns><see langword="true" />, если транспорт открыт успешно.</returns>
    bool Open( CancellationToken cancel );

    /// <summary>
    /// Закрывает транспорт.
    /// </summary>
    void Close();

    /// <summary>
    /// Записывает данные в транспорт.
    /// </summary>
    /// <param name="buffer">Буфер данных для записи в транспорт.</param>
    /// <param name="timeout">Таймаут на завершение операции.</param>
    /// <returns><see langword="true" />, если данные успешно записаны.</returns>
    bool Write( byte[] buffer, int timeout = 0 );

    /// <summary>
    /// Читает данные из транспорта.
    /// </summary>
    /// <param name="timeout">Таймаут на чтение данных.</param>
    byte[] Read( int timeout = 0 );

    /// <summary>
    /// WebPort implements this by closing the connection, so a call ends the whole link, not just
    /// the pending I/O.
    /// </summary>
    void CancelIo();

    Task<bool> WriteAsync( byte[] buffer, CancellationToken token );

    /// <summary>
    /// Implementations here return null when the peer closed the link or nothing valid was read.
    /// </summary>
    Task<byte[]> ReadAsync( CancellationToken token );
  }

}
