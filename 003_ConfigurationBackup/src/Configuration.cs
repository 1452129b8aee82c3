/*
 * Holds the backup plans for one host and database. At construction it loads them from an
 * encrypted XML file, and SaveConfiguration writes them back. If only the old per-user file
 * exists, construction first moves it to the machine-wide folder, then decrypts and parses it. A
 * file that fails to load is renamed with a "_corrupt" suffix. ToXml and FromXml carry the same
 * XML unencrypted and never touch the file. Plan changes raise OnConfigurationChange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;

using ConfigurationBackup.CommonBackup;
using ConfigurationBackup.Tools;

using log4net;

namespace ConfigurationBackup
{
  public sealed class Configuration : IEnumerable<BackupPlan>
  {
    #region LOG
    private static ILog Log { get; } = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion LOG

    public Configuration(string databasePath) : this(Dns.GetHostName(), databasePath)
    {
    }

    /// <summary>
    /// The finder is created here, so only instances built by FromXml reach the lazy creation in
    /// GetFinder.
    /// </summary>
    public Configuration(string hostName, string databasePath) : this(new ConfigurationFileFinder(configName), hostName, databasePath)
    {
    }

    private readonly List<BackupPlan> backups = new List<BackupPlan>();
    private object syncObject = new object();


    private const string configName = "config.conf";

    public const string IntegralPlanName = "integral";

    public string HostName { get; set; }
    public string Password { get; set; }
    public string DatabasePath { get; set; }

    public const string BackupsDirDefault = @"C:\Ixrevan-Integral\Backups\";

    ConfigurationFileFinder finder;

    private void LoadBackups(XmlNodeList backupsNodes, string databasePath)
    {
      Log.DebugFormat("Загрузка конфигурации для {0}:{1}", HostName, databasePath);
      foreach (XmlNode backupNode in backupsNodes)
      {
        // The host, server and database path from the constructor overwrite whatever the plan node
        // holds, unlike in FromXml.
        var backupPlan = new BackupPlan(backupNode) { HostName = HostName, DatabaseServer = HostName, DatabasePath = databasePath };
        Log.InfoFormat("Конфигурация \"{0}\" загружена для БД {1}:{2}", backupPlan, backupPlan.DatabaseServer, backupPlan.DatabasePath);
        backups.Add(backupPlan);
      }
    }

    private Configuration(ConfigurationFileFinder finder, string hostName, string databasePath)
    {
      this.finder = finder;

      HostName = hostName;
      DatabasePath = databasePath;

      // Migration must run before loading; otherwise the first start after the move finds no file
      // and begins with no plans.
      MoveConfig();
      InitializeConfig(databasePath);

      OnConfigurationChange?.Invoke(this, EventArgs.Empty);
    }

    private void MoveConfig()
    {
      var currentFinder = GetFinder();
      // An existing file in the current folder wins, and the old file is then left untouched.
      if (File.Exists(currentFinder.GetFileName())) { return; }

      var obsoleteFinder = new ConfigurationFileFinderObsolete(configName);
      if (!File.Exists(obsoleteFinder.GetFileName())) { return; }

      if (!Directory.Exists(currentFinder.DirName))
      {
        try
        {
          Log.Info("Создание директории: " + currentFinder.DirName);
          Directory.CreateDirectory(currentFinder.DirName);
        }
        catch (Exception ex)
        {
          Log.Error("Ошибка при создании директории: " + currentFinder.DirName, ex);
        }
      }

      try
      {
        Log.Info($"Перемещение файла настроек из {obsoleteFinder.GetFileName()} в {currentFinder.GetFileName()}");
        // A failed move is only logged, so loading then finds no file and starts without plans.
        File.Move(obsoleteFinder.GetFileName(), currentFinder.GetFileName());
      }
      catch (Exception ex)
      {
        Log.Error("Ошибка при переносе файла настроек: " + obsoleteFinder.GetFileName(), ex);
      }
    }

    private ConfigurationFileFinder GetFinder()
    {
      return finder ?? (finder = new ConfigurationFileFinder(configName));
    }

    private void InitializeConfig(string databasePath)
    {
      Log.Debug("Инициализация конфигурации из файла");
      lock (syncObject)
      {
        var finder = GetFinder();
        var fileName = finder.GetFileName();
        Log.DebugFormat("Попытка найти и открыть: {0}", fileName);
        if (File.Exists(fileName))
        {
          var key = new byte[32]; // placeholder: set the real 32-byte key
          var iv = new byte[16]; // placeholder: set the real 16-byte IV
          try
          {
            using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
              // Loading and SaveConfiguration both use Rijndael with its default mode and padding
              // and the same key and IV, so the two sides must stay in step.
              using (var rDel = Rijndael.Create())
              {
                using (var rAlg = new CryptoStream(fs, rDel.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                {
                  var document = new XmlDocument();
                  document.Load(rAlg);

                  // Only the first "root" element supplies the password, and a document without
                  // one throws into the corrupt-file path. Plans are then read from "backup"
                  // elements at any depth, including those nested under "projects".
                  var roots = document.GetElementsByTagName("root");

                  if (roots[0].Attributes != null)
                  {
                    foreach (XmlAttribute rootAttribute in roots[0].Attributes)
                    {
                      if (rootAttribute.Name == "password") { Password = rootAttribute.Value; }
                    }
                  }

                  // Достаем конфигурации бэкапов
                  var backupsNodes = document.GetElementsByTagName("backup");
                  // Загружаем конфигурации бэкапов
                  LoadBackups(backupsNodes, databasePath);
                }
              }
            }
            return;
          }
          catch (Exception ex)
          {
            // Wrong key material, bad padding or malformed XML all land here after the using
            // blocks have closed the stream, so the file can be renamed. An older "_corrupt" copy
            // is replaced, and plans added before the failure stay in the list. A failing delete
            // or move escapes the constructor.
            Log.Error(ex);
            File.Delete(fileName + "_corrupt");
            File.Move(fileName, fileName + "_corrupt");
            return;
          }
        }

        Log.WarnFormat("Файл настроек не существует: {0}", fileName);
      }
    }

    private void PrepareForSaving(XmlDocument document)
    {
      // The document must be empty, because a second root element would make AppendChild throw.
      var rootNode = document.CreateNode(XmlNodeType.Element, "root", string.Empty);
      document.AppendChild(rootNode);

      var passwordAttribute = document.CreateAttribute("password");
      passwordAttribute.Value = Password;

      rootNode.Attributes?.Append(passwordAttribute);

      var projectsNodes = document.CreateNode(XmlNodeType.Element, "projects", string.Empty);
      rootNode.AppendChild(projectsNodes);

      foreach (var item in backups)
      {
        item.SaveToXml(document, projectsNodes);
      }
    }

    /// <summary>
    /// The method returns true or throws; it never returns false.
    /// </summary>
    public bool SaveConfiguration()
    {
      if (syncObject == null) { syncObject = new object(); }

      lock (syncObject)
      {
        var key = new byte[32]; // placeholder: set the real 32-byte key
        var iv = new byte[16]; // placeholder: set the real 16-byte IV

        Log.Debug("Подготовка конфигурации для сохранения в файл");
        var document = new XmlDocument();
        PrepareForSaving(document);

        var finder = GetFinder();
        var fileName = finder.GetFileName();

        if (File.Exists(fileName))
        {
          // The last written file is kept as "_prev", replacing any older copy, so a failed write
          // still leaves the previous settings beside the new file.
          var backupName = fileName + "_prev";

          if (File.Exists(backupName)) { File.Delete(backupName); }
          Log.Debug("Переименование файла конфигурации из '" + fileName + "' в '" + backupName + "'");
          File.Move(fileName, backupName);
        }

        // The old file has just been moved away, so OpenOrCreate starts an empty file here.
        using (var fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write))
        {
          try
          {
            using (var rAlg = Rijndael.Create())
            using (var encryptor = new CryptoStream(fs, rAlg.CreateEncryptor(key, iv), CryptoStreamMode.Write))
            {
              Log.Debug("Сохранение конфигурации в файл: " + fileName);
              document.Save(encryptor);
              // Closing the crypto stream writes the final padded block, and the file is complete
              // only after that.
              encryptor.Close();
              fs.Close();
            }
          }
          catch (Exception ex)
          {
            // The exception is printed and rethrown, so the caller still sees the failure and
            // "_prev" holds the prior file.
            Console.WriteLine(ex);
            throw;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Wire form for the service link: the XML of config.conf, not encrypted.
    /// </summary>
    public string ToXml()
    {
      // The output has the same root, password and projects layout that SaveConfiguration
      // encrypts, with the password in plain text.
      var document = new XmlDocument();
      PrepareForSaving(document);
      return document.OuterXml;
    }

    /// <summary>
    /// Builds a configuration from its wire form without reading config.conf; the plans keep the
    /// server and path they carry.
    /// </summary>
    public static Configuration FromXml(string hostName, string databasePath, string xml)
    {
      // The parameterless constructor skips migration and loading, and no change event is raised.
      // The finder stays null until GetFinder creates it, so saving such an instance writes to the
      // usual file.
      var config = new Configuration { HostName = hostName, DatabasePath = databasePath };
      var document = new XmlDocument();
      document.LoadXml(xml);
      // The password is null when there is no document element, and empty when the attribute is
      // missing.
      config.Password = document.DocumentElement?.GetAttribute("password");
      foreach (XmlNode backupNode in document.GetElementsByTagName("backup"))
      {
        config.backups.Add(new BackupPlan(backupNode));
      }
      return config;
    }

    private Configuration()
    {
    }

    public IEnumerator<BackupPlan> GetEnumerator()
    {
      return backups.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Raised after AddPlan, RemovePlan and RemoveAll. Subscribers run synchronously on the calling
    /// thread.
    /// </summary>
    public EventHandler OnConfigurationChange;

    public void AddPlan(BackupPlan plan)
    {
      // The plan adopts this configuration's host name before it is stored.
      plan.HostName = HostName;
      backups.Add(plan);
      OnConfigurationChange?.Invoke(this, EventArgs.Empty);
    }

    public BackupPlan GetPlan(string planName)
    {
      // Names must match exactly, with case counting. With duplicate names the first plan wins,
      // and null is returned when none matches.
      return backups.FirstOrDefault(plan => planName == plan.Name);
    }

    public void RemovePlan(BackupPlan plan)
    {
      // Only the first equal occurrence is removed, and the event fires even when nothing was
      // removed.
      backups.Remove(plan);
      OnConfigurationChange?.Invoke(this, EventArgs.Empty);
    }

    public void RemoveAll()
    {
      backups.Clear();
      OnConfigurationChange?.Invoke(this, EventArgs.Empty);
    }
  }
}
