/*
 * Runs the ShortcutCreator program under mono in a fresh temp working directory, passing seven
 * positional arguments, and reads the text .lnk file it writes there. The order is name, working
 * directory, target, icon, description, window style, and the command-line arguments as Base64 of
 * UTF-16. Values with spaces are masked, because the arguments are joined with plain spaces.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ShortcutCreator;
using Xunit;

namespace Tests.ShortcutCreator
{
    // 009_ShortcutCreator: the program run as its caller starts it. Under Mono the common desktop
    // folder is empty, so the shortcut lands in the working directory.
    public class ShortcutCreatorTests
    {
        private static string Run(params string[] args)
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The arguments are joined without quotes, so a value with a space would split into
            // two arguments unless it is masked.
            var start = new ProcessStartInfo("mono", "\"" + Auxiliary.ShortcutCreatorPath + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                // Standard error is read to the end before waiting, so a full pipe cannot block
                // the child while the test waits for it to exit.
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit(60000);
                // A nonzero exit code fails the test with the program's error output as the
                // message.
                Assert.True(process.ExitCode == 0, error);
            }
            return dir;
        }

        private static string Base64Utf16(string text)
        {
            // Encoding.Unicode is UTF-16 little-endian; the arguments travel this way so that
            // quotes and spaces get through.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(text));
        }

        [Fact]
        public void WritesShortcutWithRestoredSpacesAndDecodedArguments()
        {
            var dir = Run(Auxiliary.MaskWhiteSpaces("My App"), Auxiliary.MaskWhiteSpaces("/opt/my app"),
                "/opt/app.exe", "/opt/app.ico", Auxiliary.MaskWhiteSpaces("the app"), "3",
                Base64Utf16("--config \"a b.xml\""));

            var text = File.ReadAllText(Path.Combine(dir, "My App.lnk"));
            Assert.Contains("TargetPath=/opt/app.exe", text);
            Assert.Contains("Arguments=--config \"a b.xml\"", text);
            Assert.Contains("WorkingDirectory=/opt/my app", text);
            Assert.Contains("IconLocation=/opt/app.ico", text);
            Assert.Contains("Description=the app", text);
            Assert.Contains("WindowStyle=3", text);
        }

        [Fact]
        public void NonNumericWindowStyleFallsBackToZero()
        {
            // "max" cannot be parsed as a number, so the expected window style is 0.
            var dir = Run("x", "w", "t", "i", "d", "max", Base64Utf16("-"));

            Assert.Contains("WindowStyle=0", File.ReadAllText(Path.Combine(dir, "x.lnk")));
        }
    }
}
