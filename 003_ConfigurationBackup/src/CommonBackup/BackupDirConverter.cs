/*
 * Supplies a property-grid editor that opens a folder browser for a backup directory. It does so
 * only when the edited object implements IBackupDirEditor and its host name counts as local. In
 * every other case the base UITypeEditor behavior leaves the value unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using ConfigurationBackup.Tools;

namespace ConfigurationBackup.CommonBackup
{
  public sealed class BackupDirConverter : UITypeEditor
  {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      if (context != null && provider != null)
      {
        var parentEditor = context.Instance as IBackupDirEditor;

        if (parentEditor == null)
        {
          return base.EditValue(context, provider, value);
        }

        var edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
        if (edSvc != null)
        {
          using (var fb = new FolderBrowserDialog())
          {
            try
            {
              // The browser starts at the current BackupDir when it names an existing folder, and
              // at BackupsDirDefault otherwise.
              if (string.IsNullOrEmpty(parentEditor.BackupDir))
              {
                fb.SelectedPath = Configuration.BackupsDirDefault;
              }
              else
              {
                var pDir = new DirectoryInfo(parentEditor.BackupDir);
                fb.SelectedPath = pDir.Exists ? pDir.FullName : Configuration.BackupsDirDefault;
              }
            }
            catch (Exception)
            {
              fb.SelectedPath = Configuration.BackupsDirDefault;
            }

            if (fb.ShowDialog() == DialogResult.OK)
            {
              return fb.SelectedPath;
            }
          }
        }
      }
      // A cancelled dialog or a missing editor service ends here, returning the value unchanged.
      return base.EditValue(context, provider, value);
    }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      var pt = context.Instance as IBackupDirEditor;

      // Other instance types and non-local hosts get the base edit style, so no browse button
      // appears for them.
      if (pt == null || !LocalhostHelper.IsLocalhost(pt.HostName))
      {
        return base.GetEditStyle(null);
      }

      return UITypeEditorEditStyle.Modal;
    }
  }
}
