using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Configuration;
using FirebirdSql.Data.FirebirdClient;
using log4net;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;

namespace DatabaseManager {
  /// <summary>
  /// База данных программы: настройки подключения из db.xml, фабрика сессий NHibernate по
  /// зарегистрированным файлам отображения.
  /// </summary>
  public class DBManager {
    private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    /// <summary>
    /// Виды сессий.
    /// </summary>
    public enum SessionType {
      NHibernateSession
    }

    private readonly List<FileMappingPair> mappingFiles = new List<FileMappingPair>();
    private ISessionFactory sessionFactory;

    public static DBManager Instance { get; } = new DBManager();

    private DBManager() {
    }

    /// <summary>
    /// Проверка и восстановление базы данных (CommonARM.DatabaseChecker.IDbLifter), задается программой.
    /// </summary>
    public object Validator { get; set; }

    /// <summary>
    /// Записывать ли в базу данных локализацию по умолчанию при подключении. Локализаций в базе данных
    /// этой программы нет (см. Localization.LocString), поэтому записывать нечего.
    /// </summary>
    public bool SetDefaultLocalizationItem { get; set; }

    /// <summary>
    /// Настройки из db.xml; первое подключение списка - основное.
    /// </summary>
    public DbConfiguration Settings { get; private set; } = new DbConfiguration();

    /// <summary>
    /// Файл настроек: параметр программы DbConfigurationFile, иначе db.xml в папке программы.
    /// </summary>
    public static string DbConfigurationFile =>
      Telvanor.Configuration.Configuration.Instance.GetParameter( nameof(DbConfigurationFile) )
      ?? Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "db.xml" );

    private DbConnectionSettings MainConnection => Settings.Connections.FirstOrDefault() ?? new DbConnectionSettings();

    /// <summary>
    /// Строка подключения FirebirdClient основного подключения.
    /// </summary>
    public string ConnectionString => MainConnection.ConnectionString;

    public string ServerName => new FbConnectionStringBuilder( ConnectionString ).DataSource;

    public string DataBasePath => new FbConnectionStringBuilder( ConnectionString ).Database;

    public int FirebirdPort => new FbConnectionStringBuilder( ConnectionString ).Port;

    /// <summary>
    /// Имя основного подключения; сохраняется в db.xml вызовом <see cref="CommitConnectionName"/>.
    /// </summary>
    public string ConnectionName {
      get { return MainConnection.Name; }
      set { MainConnection.Name = value; }
    }

    public void CommitConnectionName() {
      SaveDbConfiguration();
    }

    /// <summary>
    /// Читает db.xml.
    /// </summary>
    /// <returns>false, если файла нет или он не читается.</returns>
    public bool LoadDbConfiguration() {
      try {
        Settings = DbConfiguration.Load( DbConfigurationFile );
        return Settings.Connections.Count > 0;
      } catch ( Exception e ) {
        log.Error( "Ошибка чтения настроек базы данных " + DbConfigurationFile, e );
        return false;
      }
    }

    /// <summary>
    /// Записывает настройки в db.xml.
    /// </summary>
    public void SaveDbConfiguration() {
      Settings.Save( DbConfigurationFile );
    }

    /// <summary>
    /// Файлы отображения NHibernate; действуют после <see cref="ReConnect"/>. Уже зарегистрированный файл
    /// (повторный запуск программы в том же процессе) не добавляется второй раз.
    /// </summary>
    public void RegisterMappingFiles( IEnumerable<FileMappingPair> files ) {
      mappingFiles.AddRange( files.Where( file => mappingFiles.All( known => known.FileName != file.FileName ) ) );
    }

    /// <summary>
    /// Пересоздает фабрику сессий по основному подключению; прежние подключения пула закрываются
    /// (после смены или восстановления базы данных они недействительны).
    /// </summary>
    /// <param name="checkConnection">Сразу открыть подключение, чтобы неверные настройки сказались здесь.</param>
    /// <exception cref="DatabaseException">Подключиться не удалось.</exception>
    public void ReConnect( bool checkConnection ) {
      log.Info( "Подключение к базе данных " + ServerName + ":" + DataBasePath );
      try {
        FbConnection.ClearAllPools();
        var configuration = new NHibernate.Cfg.Configuration();
        configuration.DataBaseIntegration( db => {
          db.ConnectionString = ConnectionString;
          db.Dialect<FirebirdDialect>();
          db.Driver<FirebirdClientDriver>();
        } );
        foreach ( var file in mappingFiles ) {
          configuration.AddResource( file.FileName, file.AsseblyInfo );
        }

        var factory = configuration.BuildSessionFactory();
        if ( checkConnection ) {
          using ( var connection = new FbConnection( ConnectionString ) ) {
            connection.Open();
          }
        }

        sessionFactory?.Dispose();
        sessionFactory = factory;
      } catch ( Exception e ) {
        throw new DatabaseException( "Не удалось подключиться к базе данных " + ServerName + ":" + DataBasePath, e );
      }
    }

    /// <summary>
    /// Сессия с открытой транзакцией; транзакция фиксируется при освобождении.
    /// </summary>
    public SessionHolder GetSessionWithTransaction( SessionType type ) {
      if ( sessionFactory == null ) {
        throw new DatabaseException( "Нет подключения к базе данных", null );
      }

      return new SessionHolder( sessionFactory.OpenSession() );
    }

    /// <summary>
    /// Сессия NHibernate с транзакцией.
    /// </summary>
    public class SessionHolder: IDisposable {
      private readonly ISession session;
      private readonly ITransaction transaction;

      internal SessionHolder( ISession session ) {
        this.session = session;
        transaction = session.BeginTransaction();
      }

      /// <summary>
      /// Строки запроса HQL.
      /// </summary>
      public IEnumerable<T> GetAllRow<T>( string hql ) {
        return session.CreateQuery( hql ).List<T>();
      }

      public void Dispose() {
        try {
          transaction.Commit();
        } finally {
          session.Dispose();
        }
      }
    }
  }
}
