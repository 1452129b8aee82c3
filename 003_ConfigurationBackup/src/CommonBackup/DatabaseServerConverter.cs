/*
 * Edits one server-and-path pair of a BackupPlan in a modal dialog. EditValue reads the pair
 * through GetLocation and shows it in a DatabaseLocationEditor. On OK it writes the new pair back
 * through SetLocation, then returns whatever the grid's own property now reads from the plan. The
 * two sealed subclasses choose the main or the reserve pair and the editor's mode.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ConfigurationBackup.CommonBackup
{
    /// <summary>
    /// Grid editor of a plan's database location: server and path are chosen in
    /// DatabaseLocationEditor and written on the plan itself, because the edited display property
    /// drops what it is given. Returns the new display text.
    /// </summary>
    public abstract class DatabaseServerConverter : UITypeEditor
    {
        /// <summary>
        /// Passed to DatabaseLocationEditor: the main location uses Open and the reserve location
        /// uses Save.
        /// </summary>
        protected abstract DatabaseLocationEditor.DBMode Mode { get; }

        protected abstract void GetLocation(BackupPlan plan, out string server, out string path);

        protected abstract void SetLocation(BackupPlan plan, string server, string path);

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Works only when the grid edits a BackupPlan and the editor service is present;
            // otherwise the base editor runs.
            var plan = context?.Instance as BackupPlan;
            var edSvc = (IWindowsFormsEditorService)provider?.GetService(typeof(IWindowsFormsEditorService));
            if (plan == null || edSvc == null)
            {
                return base.EditValue(context, provider, value);
            }

            // The dialog starts from the plan's current server and path.
            GetLocation(plan, out var server, out var path);
            using (var form = new Form { Text = "База данных", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false })
            {
                var editor = new DatabaseLocationEditor(server, path, Mode) { Dock = DockStyle.Top };
                var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(editor);
                form.Controls.Add(btnOk);
                form.AcceptButton = btnOk;
                // Sizes the dialog so it fits the editor's width, with the editor at the top and
                // the OK button below it.
                form.ClientSize = new System.Drawing.Size(editor.Width, editor.Height + btnOk.Height);

                // Closing the dialog without OK leaves the plan unchanged.
                if (edSvc.ShowDialog(form) == DialogResult.OK)
                {
                    editor.GetParams(out server, out path);
                    SetLocation(plan, server, path);
                }
            }
            // The value is read again from the plan, because SetLocation changed the plan and not
            // the value passed in; context is not null here, since plan came from it. If there is
            // no descriptor or it returns null, the original value comes back.
            return context.PropertyDescriptor?.GetValue(plan) ?? value;
        }
    }

    /// <summary>
    /// Main location: DatabaseServer and DatabasePath, opened in Open mode.
    /// </summary>
    public sealed class DatabaseServerConverterMain : DatabaseServerConverter
    {
        protected override DatabaseLocationEditor.DBMode Mode => DatabaseLocationEditor.DBMode.Open;

        protected override void GetLocation(BackupPlan plan, out string server, out string path)
        {
            server = plan.DatabaseServer;
            path = plan.DatabasePath;
        }

        protected override void SetLocation(BackupPlan plan, string server, string path)
        {
            plan.DatabaseServer = server;
            plan.DatabasePath = path;
        }
    }

    /// <summary>
    /// Reserve location: ReserveDatabaseServer and ReserveDatabasePath, chosen in Save mode.
    /// </summary>
    public sealed class DatabaseServerConverterReserve : DatabaseServerConverter
    {
        protected override DatabaseLocationEditor.DBMode Mode => DatabaseLocationEditor.DBMode.Save;

        protected override void GetLocation(BackupPlan plan, out string server, out string path)
        {
            server = plan.ReserveDatabaseServer;
            path = plan.ReserveDatabasePath;
        }

        protected override void SetLocation(BackupPlan plan, string server, string path)
        {
            plan.ReserveDatabaseServer = server;
            plan.ReserveDatabasePath = path;
        }
    }
}
