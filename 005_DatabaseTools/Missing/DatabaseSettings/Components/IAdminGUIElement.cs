using System.Windows.Forms;

namespace DatabaseSettings.Components
{
    /// <summary>
    /// A page of the administrator tool. The host shows GetCurrentControl, calls InfoToControls once the
    /// page sits on its form, and BeforeFinalize before closing (cancel keeps the form open).
    /// </summary>
    public interface IAdminGUIElement
    {
        void BeforeFinalize(ref bool cancel);

        UserControl GetCurrentControl();

        void InfoToControls();

        ShowType GetShowType();
    }

    /// <summary>
    /// How the host shows a page: File pages edit the program's settings files, Hide pages work on their own.
    /// </summary>
    public enum ShowType
    {
        File,
        Hide
    }

    /// <summary>
    /// The form that holds a page or an editor; OK and Cancel end the editing there.
    /// </summary>
    public interface IGuiElementHolder
    {
        /// <summary>
        /// The host's own controls (menu), disabled while a page works; null if there are none.
        /// </summary>
        Control GetManagementControl();

        void OK();

        void Cancel();
    }

    /// <summary>
    /// Marks a form that manages editors of the administrator tool.
    /// </summary>
    public interface IManagementControl
    {
    }
}
