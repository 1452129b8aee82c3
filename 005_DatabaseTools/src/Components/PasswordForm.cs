/*
 * A fixed-size modal dialog with a masked text box. OK and Cancel close it through their
 * DialogResult, and Enter and Esc press them. The caller reads the typed code with GetPassword
 * after ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DatabaseTools.Components
{
    /// <summary>
    /// Asks for the access code of the backup maintenance service.
    /// </summary>
    public class PasswordForm : Form
    {
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true, Location = new Point(12, 32), Width = 260 };

        public PasswordForm()
        {
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 64) };
            var btnCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(197, 64) };
            Controls.AddRange(new Control[] { new Label { Text = "Код доступа к Службе обслуживания:", AutoSize = true, Location = new Point(12, 10) }, txtPassword, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Text = "Код доступа";
            ClientSize = new Size(284, 99);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
        }

        public string GetPassword()
        {
            // Returns the text exactly as typed, or an empty string if nothing was entered; no
            // check is made here.
            return txtPassword.Text;
        }
    }
}
