using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Core.Exceptions;
using DatabaseManager;
using FirebirdSql.Data.FirebirdClient;
using Localization;

namespace DatabaseSettings.Components.ConnectionEditor
{
    /// <summary>
    /// Editor of one connection: name, server, port and database path (user and password stay those of the
    /// edited or the main connection). After InfoToControls it edits the main connection, and OK switches the
    /// program to it; otherwise OK writes the fields into the item given by SetConnectionItem (a new item of
    /// the model without one) and closes the holder.
    /// </summary>
    public class ConnectionEditorFrame : UserControl
    {
        private const int defaultPort = 3050;

        private IGuiElementHolder holder;
        private DataModel model;
        private Action reConnect;
        private ConnectionItem item;
        private bool editsMain;

        private readonly TextBox txtName = new TextBox();
        private readonly TextBox txtServer = new TextBox();
        private readonly NumericUpDown numPort = new NumericUpDown { Maximum = 65535 };
        private readonly TextBox txtPath = new TextBox();
        private readonly CheckBox chkActive = new CheckBox { Text = "Использовать", Checked = true };
        private readonly Button btnOk = new Button { Text = "OK" };
        private readonly Button btnSetDefault = new Button { Text = "Основное", Visible = false };
        private readonly Button btnCancel = new Button { Text = "Отмена" };

        public ConnectionEditorFrame()
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            AddRow(layout, "Имя", txtName, chkActive);
            AddRow(layout, "Сервер", txtServer, numPort);
            AddRow(layout, "Путь к БД", txtPath, null);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnSetDefault, btnOk });
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 4);
            Controls.Add(layout);
            MinimumSize = new Size(455, 112);

            btnOk.Click += BtnOkClick;
            btnSetDefault.Click += BtnSetDefaultClick;
            btnCancel.Click += BtnCancelClick;
        }

        private static void AddRow(TableLayoutPanel layout, string caption, Control field, Control extra)
        {
            int row = layout.RowCount++;
            layout.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            field.Dock = DockStyle.Fill;
            layout.Controls.Add(field, 1, row);
            if (extra != null)
            {
                layout.Controls.Add(extra, 2, row);
            }
        }

        public void Initialize(IGuiElementHolder holder, DataModel model, ButtonTypes buttonTypes, Action reConnect)
        {
            this.holder = holder;
            this.model = model;
            this.reConnect = reConnect;
            btnSetDefault.Visible = buttonTypes == ButtonTypes.OkSetDefCancel;
            txtServer.Text = "localhost";
            numPort.Value = defaultPort;
        }

        public void SetConnectionItem(ConnectionItem connectionItem)
        {
            item = connectionItem;
            btnSetDefault.Enabled = !item.IsDefault;
            ShowItem();
        }

        /// <summary>
        /// editOnlyNames leaves only the name editable.
        /// </summary>
        public void SetControlsEnability(bool editOnlyNames)
        {
            txtServer.Enabled = numPort.Enabled = txtPath.Enabled = chkActive.Enabled = !editOnlyNames;
        }

        /// <summary>
        /// Shows the main connection.
        /// </summary>
        public void InfoToControls()
        {
            editsMain = true;
            chkActive.Visible = false;
            item = model.Connections.First(connection => connection.IsDefault);
            ShowItem();
        }

        /// <summary>
        /// Nothing is held open: the fields take effect only through OK.
        /// </summary>
        public void BeforeFinalize(ref bool cancel)
        {
        }

        /// <summary>
        /// Puts a new database path into the editor; apply switches the main connection to it at once.
        /// </summary>
        public void SetNewDatabase(string path, bool apply)
        {
            txtPath.Text = path;
            if (apply)
            {
                ApplyMain();
            }
        }

        public string GetEditorServerName()
        {
            return txtServer.Text;
        }

        public int GetEditorServerPort()
        {
            return (int)numPort.Value;
        }

        /// <summary>
        /// Converts the analog values of the connected database when it has devices to convert.
        /// </summary>
        public void ConvertAnalogValues()
        {
            int maxDev = DataBaseUtils.GetMaxDevicesID();
            if (maxDev > 0)
            {
                DataBaseUtils.ConvertАnalogValues(maxDev);
            }
        }

        private void ShowItem()
        {
            var builder = new FbConnectionStringBuilder(item.ConnectionString);
            txtName.Text = item.Name;
            txtServer.Text = builder.DataSource;
            numPort.Value = builder.Port;
            txtPath.Text = builder.Database;
            chkActive.Checked = item.IsActive;
        }

        /// <summary>
        /// The fields over the edited connection's string (a new one starts from the main connection's).
        /// </summary>
        private string BuildConnectionString()
        {
            var source = item ?? model.Connections.First(connection => connection.IsDefault);
            return new FbConnectionStringBuilder(source.ConnectionString)
            {
                DataSource = txtServer.Text,
                Port = (int)numPort.Value,
                Database = txtPath.Text
            }.ToString();
        }

        private void ApplyMain()
        {
            try
            {
                model.ChangeConnection(BuildConnectionString(), txtName.Text, reConnect);
            }
            catch (DatabaseConnectionException)
            {
                MessageBox.Show(LocString.KeyToString("@+DBConnectionError"), LocString.KeyToString("@+ConnectionErrorCaption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnOkClick(object sender, EventArgs e)
        {
            if (editsMain)
            {
                ApplyMain();
                return;
            }

            string connectionString = BuildConnectionString();
            if (item == null)
            {
                int id = model.Connections.Count == 0 ? 0 : model.Connections.Max(connection => connection.Id) + 1;
                item = new ConnectionItem { Id = id, OrderBy = id };
                model.Connections.Add(item);
            }

            item.Name = txtName.Text;
            item.IsActive = chkActive.Checked;
            item.ConnectionString = connectionString;
            holder.OK();
        }

        /// <summary>
        /// The edited extra connection becomes the main one; the old main one takes its place in the list.
        /// </summary>
        private void BtnSetDefaultClick(object sender, EventArgs e)
        {
            ConnectionItem main = model.Connections.First(connection => connection.IsDefault);
            string mainConnectionString = main.ConnectionString;
            string mainName = main.Name;
            try
            {
                model.ChangeConnection(BuildConnectionString(), txtName.Text, reConnect);
            }
            catch (DatabaseConnectionException)
            {
                MessageBox.Show(LocString.KeyToString("@+DBConnectionError"), LocString.KeyToString("@+ConnectionErrorCaption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            item.ConnectionString = mainConnectionString;
            item.Name = mainName;
            holder.OK();
        }

        private void BtnCancelClick(object sender, EventArgs e)
        {
            if (editsMain)
            {
                ShowItem();
                return;
            }

            holder.Cancel();
        }
    }
}
