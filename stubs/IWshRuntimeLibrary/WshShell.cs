// Stand-in for the Windows Script Host Object Model (IWshRuntimeLibrary), a Windows COM library.
// Only what ShortcutCreator calls: CreateShortcut and the shortcut's setters and Save. Save writes the
// shortcut as a plain "Key=Value" text file at the given path instead of a binary Windows .lnk.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Arguments { set; }
        string TargetPath { set; }
        int WindowStyle { set; }
        string Description { set; }
        string WorkingDirectory { set; }
        string IconLocation { set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string Arguments { get; set; }
        public string TargetPath { get; set; }
        public int WindowStyle { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            var text = new StringBuilder();
            text.AppendLine("[Shortcut]");
            text.AppendLine("TargetPath=" + TargetPath);
            text.AppendLine("Arguments=" + Arguments);
            text.AppendLine("WorkingDirectory=" + WorkingDirectory);
            text.AppendLine("IconLocation=" + IconLocation);
            text.AppendLine("Description=" + Description);
            text.AppendLine("WindowStyle=" + WindowStyle);
            File.WriteAllText(fullName, text.ToString(), Encoding.UTF8);
        }
    }
}
