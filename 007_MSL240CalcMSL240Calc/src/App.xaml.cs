/*
 * Starts the WPF application: Main fixes the thread's formatting culture to Russian, picks the UI
 * culture from command-line switches, then creates the App and runs it with the startup window set
 * by InitializeComponent. The UI culture picked here also decides which catalog language LoadData
 * reads.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Threading;
using System.Text.RegularExpressions;

namespace MSL240Calc.MSL240Calc {

    public class App : Application {
        static CultureInfo myCulture = null;
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("MSL240Calc/Window1.xaml", System.UriKind.Relative);
        }
        
        [System.STAThreadAttribute()]
        public static void Main(string[] args) {
            // IsMatch looks for the text anywhere in an argument and ignores case, so "-EN" or
            // "--english" also select English.
            Regex rusregRus = new Regex("-ru", RegexOptions.IgnoreCase);
            Regex rusregEng = new Regex("-en", RegexOptions.IgnoreCase);
            myCulture = new CultureInfo("ru");
            Thread.CurrentThread.CurrentCulture = myCulture;
            Thread.CurrentThread.CurrentUICulture = myCulture;

            if (args.Length == 0)
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("ru");
            }
            else
            {
                // Arguments are read in order and the last matching one wins, e.g. "-en -ru" ends
                // in Russian; CurrentCulture stays Russian either way.
                for (int i = 0; i < args.Length; i++)
                {
                    if (rusregEng.IsMatch(args[i]))
                    {
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
                    }
                    else if (rusregRus.IsMatch(args[i]))
                    {
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("ru");
                    }
                }
            }
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
