/*
 * Reads and writes the text of single XML elements in a configuration file kept in a "Certificate"
 * folder under the user's personal documents folder, with the file name taken from the app
 * settings. Each call loads the file from disk again, so changes saved by SetNodeValue are seen by
 * the next GetNodeValue. Any failure is shown in a modal WPF error box and logged instead of being
 * thrown.
 */
namespace CreateCertificateWizard {
    using log4net;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Configuration;

    public class CertificateCreatorConfiguration {
        private static readonly ILog Log = log4net.LogManager
            .GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Worked out once, when the type is first used. If the app setting is missing,
        /// Path.Combine gets null and throws, so the type fails to initialize.
        /// </summary>
        public static string ConfigurationFilePath = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Certificate"),
            ConfigurationManager.AppSettings["ConfigurationFile"]);

        /// <summary>
        /// Built the same way as the configuration path, but neither method here uses it.
        /// </summary>
        public static string ReadMeFilePath = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Certificate"),
            ConfigurationManager.AppSettings["ReadMeFile"]);

        public static string GetNodeValue(string nodeName) {
            Log.Info("GetNodeValue(nodeName)");
            string returnResult = null;

            try {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.Load(ConfigurationFilePath);
                // Only the first element with that tag, at any depth, is read. If there is none,
                // the indexer returns null and InnerText throws, which the catch below handles.
                returnResult = xmlDocument.GetElementsByTagName(nodeName)[0].InnerText;
            }
            catch (Exception exception) {
                string message = "Ошибка запроса величины узла: \r\n" + exception.Message +
                                 "\r\nОбратитесь к Администратору сервера";
                string caption = "Запрос величины узла завершился ошибкой";
                // The dialog blocks until it is closed, and the method then returns null.
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                Log.Error(message, exception);
            }

            return returnResult;
        }

        public static void SetNodeValue(string nodeName, string val) {
            Log.Info("SetNodeValue(nodeName, val)");

            try {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.Load(ConfigurationFilePath);
                // Only the first match is changed. Save then rewrites the whole file, so if
                // anything fails before Save, the file on disk stays as it was.
                xmlDocument.GetElementsByTagName(nodeName)[0].InnerText = val;
                xmlDocument.Save(ConfigurationFilePath);
            }
            catch (Exception exception) {
                string message = "Ошибка установки величины узла: \r\n" + exception.Message +
                                 "\r\nОбратитесь к Администратору сервера";
                string caption = "Установка величины узла завершилась ошибкой";
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                Log.Error(message, exception);
            }
        }
    }
}
