using System.Drawing;
using TenTec.Windows.iGridLib;

namespace Telvanor.GUI.Common.iGridEnvironment
{
    /// <summary>
    /// The program's grid: iGrid with the program's colours, applied by InitializeVisual.
    /// </summary>
    public class BaseiGrid : iGrid
    {
        public iGridColorScheme ColorScheme { get; set; } = iGridColorScheme.DEFAULT_SCHEME;

        /// <summary>
        /// Kept only: no grid here has a context menu of the program's, so the right button does what the
        /// grid itself does.
        /// </summary>
        public bool UseBaseRightClickBehaviour { get; set; }

        /// <summary>
        /// Applies the colour scheme; call once the columns are made.
        /// </summary>
        public void InitializeVisual()
        {
            BackColor = ColorScheme.BackColor;
            ForeColor = ColorScheme.ForeColor;
        }
    }

    /// <summary>
    /// Colours of the program's grids.
    /// </summary>
    public class iGridColorScheme
    {
        public static readonly iGridColorScheme DEFAULT_SCHEME = new iGridColorScheme(SystemColors.Window, SystemColors.WindowText);

        public iGridColorScheme(Color backColor, Color foreColor)
        {
            BackColor = backColor;
            ForeColor = foreColor;
        }

        public Color BackColor { get; }

        public Color ForeColor { get; }
    }
}
