/*
 * Builds and parses backup file names of the form "name yyyy-MM-dd_HH.mm.ss.FBK". Analyze recovers
 * the name and the date from that fixed-length suffix.
 */
using System;

using log4net;

namespace ConfigurationBackup.CommonBackup
{
  public class BackupFileHelper
  {
    public bool Analyze(string fileName)
    {
      try
      {
        // For "db 2024-01-02_03.04.05.FBK", the last 23 characters are the timestamp plus ".FBK".
        // Removing 24 characters also drops the space, leaving "db". Remove(19) and the
        // replacements then give "2024-01-02 03:04:05". Names shorter than the suffix throw, are
        // logged and return false.
        var tmpStr = fileName.Substring(fileName.Length - 23, 23);
        Backupname = fileName.Remove(fileName.Length - 24);

        if (!DateTime.TryParse(tmpStr.Remove(19).Replace(".", ":").Replace("_", " "), out var t)) { return false; }
        BackupDate = t.ToString();
      }
      catch (Exception ex)
      {
        log.Error($"BackupFileHelper.Analyze({fileName}): {ex.Message}", ex);
        return false;
      }

      return true;
    }

    public string Backupname { get; set; }

    public string BackupDate { get; set; }

    public static string GenerateBackupFileName(string name, DateTime dateTime)
    {
      return $"{name} {dateTime.Year:D4}-{dateTime.Month:D2}-{dateTime.Day:D2}_{dateTime.Hour:D2}.{dateTime.Minute:D2}.{dateTime.Second:D2}.FBK";
    }

    private static readonly ILog log = LogManager.GetLogger(typeof(BackupFileHelper));
  }
}
