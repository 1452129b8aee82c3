using System;
using System.Reflection;
using FirebirdSql.Data.FirebirdClient;
using log4net;

namespace DatabaseManager {
  /// <summary>
  /// Параметры модели (таблица INT_MODEL_PARAMS) и преобразование аналоговых значений старого формата.
  /// </summary>
  public static class DataBaseUtils {
    private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    private const string convertAnalogValuesParameter = "ConvertAnalogValues";

    // Значение параметра ConvertAnalogValues: преобразование выполнено или не нужно.
    private const string analogValuesConverted = "2";

    /// <summary>
    /// Нужно ли преобразовывать аналоговые значения.
    /// </summary>
    /// <param name="defaultValue">Ответ, если параметр ConvertAnalogValues не записан.</param>
    public static bool GetAnalogValueConvert( bool defaultValue ) {
      string value = GetModelParameter( convertAnalogValuesParameter );
      return value == null ? defaultValue : value != analogValuesConverted;
    }

    /// <summary>
    /// Счетчик устройств конвертера (параметр MaxDevicesID). Без параметра: 0, если значений
    /// старого формата (таблица INT_STATES2) в базе данных нет, иначе -1.
    /// </summary>
    public static int GetMaxDevicesID() {
      int maxDevicesId;
      if ( int.TryParse( GetModelParameter( "MaxDevicesID" ), out maxDevicesId ) ) {
        return maxDevicesId;
      }

      using ( var connection = Open() )
      using ( var command = new FbCommand( "select count(*) from RDB$RELATIONS where RDB$RELATION_NAME = @name", connection ) ) {
        command.Parameters.AddWithValue( "@name", "INT_STATES2" );
        return Convert.ToInt64( command.ExecuteScalar() ) == 0 ? 0 : -1;
      }
    }

    /// <summary>
    /// Записывает параметр модели.
    /// </summary>
    public static void SetModelParameter( string name, string value ) {
      using ( var connection = Open() )
      using ( var command = new FbCommand( "update or insert into INT_MODEL_PARAMS (NAME, PARAM_VALUE) values (@name, @value) matching (NAME)", connection ) ) {
        command.Parameters.AddWithValue( "@name", name );
        command.Parameters.AddWithValue( "@value", value );
        command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Версия модели базы данных (параметр Version) не ниже <paramref name="version"/>.
    /// </summary>
    public static bool GetValidBD( int version ) {
      int dbVersion;
      return int.TryParse( GetModelParameter( "Version" ), out dbVersion ) && dbVersion >= version;
    }

    /// <summary>
    /// Переносит аналоговые значения устройств 1..<paramref name="maxDev"/> из таблицы старого формата
    /// INT_STATES2 в INT_STATES и отмечает преобразование выполненным.
    /// </summary>
    public static void ConvertАnalogValues( int maxDev ) {
      using ( var connection = Open() )
      using ( var transaction = connection.BeginTransaction() ) {
        foreach ( string sql in new[] {
          "insert into INT_STATES (DEVICE_ID, STATE_TIME, STATE_VALUE) select DEVICE_ID, STATE_TIME, STATE_VALUE from INT_STATES2 where DEVICE_ID <= @maxDev",
          "delete from INT_STATES2 where DEVICE_ID <= @maxDev"
        } ) {
          using ( var command = new FbCommand( sql, connection, transaction ) ) {
            command.Parameters.AddWithValue( "@maxDev", maxDev );
            command.ExecuteNonQuery();
          }
        }

        transaction.Commit();
      }

      log.Info( "Аналоговые значения преобразованы, устройств: " + maxDev );
      SetModelParameter( convertAnalogValuesParameter, analogValuesConverted );
    }

    private static string GetModelParameter( string name ) {
      using ( var connection = Open() )
      using ( var command = new FbCommand( "select PARAM_VALUE from INT_MODEL_PARAMS where NAME = @name", connection ) ) {
        command.Parameters.AddWithValue( "@name", name );
        return command.ExecuteScalar() as string;
      }
    }

    private static FbConnection Open() {
      var connection = new FbConnection( DBManager.Instance.ConnectionString );
      connection.Open();
      return connection;
    }
  }
}
