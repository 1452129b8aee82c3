using System;
using System.Windows.Forms;

namespace vdFormsResExample
{
    /// <summary>
    /// Opens the French print manager and, beside it, the French pen assignment dialog, as VectorDraw would.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// With "-close" the dialogs are shown, their captions printed and the program ends (for a scripted run);
        /// otherwise they stay open until the print manager is closed.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var printManager = new vdFormsRes.frmPrintManager();
            var penAsigment = new vdFormsRes.frmPenAsigment();
            printManager.Show();
            penAsigment.Show(printManager);
            Application.DoEvents();
            Console.WriteLine(printManager.Text);
            Console.WriteLine(penAsigment.Text);
            if (args.Length > 0 && args[0] == "-close")
            {
                return;
            }
            Application.Run(printManager);
        }
    }
}
