using System;
using System.Collections.Generic;
using Core.SApi;

namespace BaseAdapter.Exceptions {
  /// <summary>
  /// Адаптер не удалось открыть. Описания причин для пользователя добавляются оператором +.
  /// </summary>
  [Serializable]
  public class OpenAdapterException: Exception {
    public OpenAdapterException( string message ): base( message ) {
    }

    public OpenAdapterException( string message, Exception innerException ): base( message, innerException ) {
    }

    /// <summary>
    /// Описания причин, по которым адаптер не открыт.
    /// </summary>
    public IList<ErrorDescription> Errors { get; } = new List<ErrorDescription>();

    /// <summary>
    /// Добавляет описание ошибки и возвращает то же исключение.
    /// </summary>
    public static OpenAdapterException operator +( OpenAdapterException exception, ErrorDescription error ) {
      if ( error != null ) {
        exception.Errors.Add( error );
      }

      return exception;
    }

    /// <summary>
    /// Добавляет описания ошибок и возвращает то же исключение.
    /// </summary>
    public static OpenAdapterException operator +( OpenAdapterException exception, ICollection<ErrorDescription> errors ) {
      if ( errors != null ) {
        foreach ( var error in errors ) {
          exception += error;
        }
      }

      return exception;
    }
  }
}
