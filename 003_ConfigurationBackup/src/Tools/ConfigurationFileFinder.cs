/*
 * Builds the configuration file path inside a fixed subfolder of the machine-wide application data
 * folder, creating that folder during construction. The obsolete subclass points at the per-user
 * roaming folder and serves only as the migration source in Configuration.
 */
using System;
using System.IO;

namespace ConfigurationBackup.Tools
{
  public class ConfigurationFileFinder
  {
    protected string FileName;

    public string DirName { get; protected set; }

    /// <summary>
    /// Lets the subclass set both fields itself, without the base creating the machine-wide folder.
    /// </summary>
    protected ConfigurationFileFinder() { }

    public ConfigurationFileFinder(string fileName)
    {
      FileName = fileName;
      DirName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixrevan-Integral", "BackupServer");
      if (!Directory.Exists(DirName))
      {
        Directory.CreateDirectory(DirName);
      }
    }

    public string GetFileName() => Path.Combine(DirName, FileName);

    public override string ToString() => GetFileName();
  }

  [Obsolete]
  public class ConfigurationFileFinderObsolete : ConfigurationFileFinder
  {
    public ConfigurationFileFinderObsolete(string fileName)
    {
      FileName = fileName;
      DirName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ixrevan-Integral", "BackupServer");
      if (!Directory.Exists(DirName))
      {
        Directory.CreateDirectory(DirName);
      }
    }
  }
}
