using System;
using System.Reflection;
using System.Windows.Forms;
using Argus.Presentation.Monitoring;
using ConfigurationBackup.CommonBackup;
using DatabaseManager;
using Localization;
using log4net;

namespace DatabaseTools.Components
{
    /// <summary>
    /// Progress dialog of a backup or restore of a plan's database through an IDbLifter.
    /// </summary>
    public class DbOdsLiftingProgressForm : ProgressForm
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IDbLifter DatabaseValidator { get; set; }

        /// <summary>
        /// Reconnects the program to its database; a failure is shown over owner, not thrown.
        /// </summary>
        public static void SafeReConnect(Form owner)
        {
            try
            {
                DBManager.Instance.ReConnect(true);
            }
            catch (Exception e)
            {
                log.Error("Ошибка переподключения к базе данных", e);
                MessageBox.Show(owner, e.Message, LocString.KeyToString("@+ConnectionErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
