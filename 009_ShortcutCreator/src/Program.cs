/*
 * Creates a shortcut file on the all-users desktop from seven positional command-line arguments.
 * Main restores spaces in the first five with RestoreWhiteSpaces, parses the window style, decodes
 * the Base64 UTF-16 arguments text, then hands everything to CreateShortcut, which sets the
 * shortcut properties through Windows Script Host and saves it.
 */
using IWshRuntimeLibrary;
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Text;

namespace ShortcutCreator
{
    internal class Program
    {
        private static string RestoreWhiteSpaces(string parameter)
        {
            return parameter.Replace(Auxiliary.MaskingString, " ");
        }

        private static void CreateShortcut(string shortcutName, string workingDirectory, string applicationPath, string iconPath, string description, int windowStyle, string argsText)
        {
            var wsh = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), shortcutName + ".lnk"));
            shortcut.Arguments = argsText;
            shortcut.TargetPath = applicationPath;
            shortcut.WindowStyle = windowStyle;
            shortcut.Description = description;
            shortcut.WorkingDirectory = workingDirectory;
            shortcut.IconLocation = iconPath;
            shortcut.Save();
        }

        private static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            
            // Fewer than seven arguments throw IndexOutOfRangeException before any shortcut is
            // written.
            string lnkName = RestoreWhiteSpaces(args[0]);
            string workingDirectory = RestoreWhiteSpaces(args[1]);
            string applicationPath = RestoreWhiteSpaces(args[2]);
            string iconPath = RestoreWhiteSpaces(args[3]);
            string description = RestoreWhiteSpaces(args[4]);
            int windowStyle = 0;
            // A non-numeric value leaves windowStyle at 0, because TryParse sets its out value to
            // 0 on failure.
            int.TryParse(args[5], out windowStyle);

            // Base64 keeps spaces and quotes in the arguments text inside one argument;
            // Encoding.Unicode reads the bytes as UTF-16 little-endian.
            byte[] base64EncodedBytes = Convert.FromBase64String(args[6]);
            string argsText = Encoding.Unicode.GetString(base64EncodedBytes);

            CreateShortcut(lnkName, workingDirectory, applicationPath, iconPath, description, windowStyle, argsText);

            Application.Exit();
        }
    }
}
