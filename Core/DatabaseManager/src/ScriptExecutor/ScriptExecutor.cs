using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FirebirdSql.Data.FirebirdClient;
using log4net;

namespace DbComparer.ScriptExecutor {
  /// <summary>
  /// Выполняет SQL-скрипты (операторы через ";") в базе данных Firebird и создает базу данных по скрипту.
  /// </summary>
  public class ScriptExecutor {
    private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    // Учетная запись сервера по умолчанию, как в планах резервного копирования.
    private const string userName = "SYSDBA";
    private const string password = "masterkey";

    private readonly string script;
    private string connectionString;

    public ScriptExecutor() {
    }

    /// <param name="script">Скрипт новой базы данных для <see cref="CreateNewDatabase"/>.</param>
    public ScriptExecutor( string script ) {
      this.script = script;
    }

    public void SetDatabase( string server, string path, int port ) {
      connectionString = new FbConnectionStringBuilder {
        DataSource = server,
        Database = path,
        Port = port,
        UserID = userName,
        Password = password
      }.ToString();
    }

    /// <summary>
    /// Выполняет операторы скрипта по одному. Ошибка оператора пишется в лог, выполнение продолжается.
    /// </summary>
    public void ExecScript( string sql, string logFile ) {
      try {
        using ( var connection = new FbConnection( connectionString ) ) {
          connection.Open();
          foreach ( string statement in Split( sql ) ) {
            try {
              using ( var command = new FbCommand( statement, connection ) ) {
                command.ExecuteNonQuery();
              }

              WriteLog( logFile, "Выполнено: " + statement );
            } catch ( Exception e ) {
              log.Error( "Ошибка выполнения: " + statement, e );
              WriteLog( logFile, "Ошибка выполнения: " + statement + ": " + e.Message );
            }
          }
        }
      } catch ( Exception e ) {
        log.Error( "Ошибка подключения к базе данных для выполнения скрипта", e );
        WriteLog( logFile, "Ошибка подключения: " + e.Message );
      }
    }

    /// <summary>
    /// Создает базу данных и выполняет в ней скрипт, заданный в конструкторе.
    /// </summary>
    /// <exception cref="Exception">База данных не создана или оператор скрипта не выполнен.</exception>
    public void CreateNewDatabase( string server, string path, int port ) {
      SetDatabase( server, path, port );
      log.Info( "Создание базы данных " + server + ":" + path );
      FbConnection.CreateDatabase( connectionString );
      using ( var connection = new FbConnection( connectionString ) ) {
        connection.Open();
        foreach ( string statement in Split( script ) ) {
          using ( var command = new FbCommand( statement, connection ) ) {
            command.ExecuteNonQuery();
          }
        }
      }
    }

    private static IEnumerable<string> Split( string sql ) {
      return sql.Split( ';' ).Select( statement => statement.Trim() ).Where( statement => statement.Length > 0 );
    }

    private static void WriteLog( string logFile, string line ) {
      Directory.CreateDirectory( Path.GetDirectoryName( logFile ) );
      File.AppendAllText( logFile, DateTime.Now + " " + line + Environment.NewLine );
    }
  }
}
