/*
 * Defines a view contract: the view supplies a Windows Forms control that hosts it, accepts a
 * backup plan, and is told of server state changes along with accompanying data.
 */
using System.Windows.Forms;
using ConfigurationBackup.CommonBackup;

namespace DatabaseTools.Components
{
    public interface IDatabaseToolsView
    {
        Control GetHolder();
        void SetPlan(BackupPlan newPlan);
        void StateUpdated(BackupServerState newState, object data);

        bool IsInitializer { get; set; }
    }

    /// <summary>
    /// Has the same signature as IDatabaseToolsView.StateUpdated, so a view's method can be bound
    /// to this delegate directly.
    /// </summary>
    public delegate void StateUpdatedDelegate(BackupServerState newState, object data);

    public enum BackupServerState
    {
        Connected,
        Disconnected,
        Connecting,
        SwitchedOff
    }
}
