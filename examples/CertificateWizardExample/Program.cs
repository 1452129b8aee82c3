using System;
using System.Windows.Controls;
using CreateCertificateWizard;

namespace CertificateWizardExample
{
    /// <summary>
    /// Reads one node of Documents\Certificate\CertificateConfiguration.xml, lets the user edit it in the
    /// preview dialog and writes it back when the changes are saved.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            string nodeName = args.Length > 0 ? args[0] : "Subject";
            string value = CertificateCreatorConfiguration.GetNodeValue(nodeName);

            var preview = new PreviewResult { Title = nodeName };
            // TxtBox is internal to the wizard's assembly, so it is reached through the window's name scope.
            ((TextBox)preview.FindName("TxtBox")).Text = value;
            if (preview.ShowDialog() == true)
            {
                CertificateCreatorConfiguration.SetNodeValue(nodeName, preview.SavedFileContent);
            }
        }
    }
}
