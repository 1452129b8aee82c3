/*
 * Provides one settings panel for two jobs: editing database connections and creating a blank
 * database. The main connection is edited by the embedded connection editor, and this frame passes
 * finalization checks, loading, reconnection and value conversion on to it. Additional connections
 * are listed in a grid built from the shared data model and changed through modal editor dialogs.
 * The grid is rebuilt after each change and whenever the model reports a connection state change.
 * Database creation runs through a creator object whose state events are marshalled to the UI
 * thread, and the management control and connection editor are disabled while it runs.
 */
#region

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telvanor.Configuration;
using Telvanor.GUI.Common.iGridEnvironment;
using Core.Configuration;
using Core.Exceptions;
using Core.SApi;
using DatabaseTools.Properties;
using FirebirdSql.Data.FirebirdClient;
using log4net;
using Localization;
using DatabaseSettings.AdministratorEngine;
using TenTec.Windows.iGridLib;
using DatabaseSettings.Components.ConnectionEditor;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using DatabaseSettings.Components;
using DatabaseManager;

#endregion

namespace DatabaseTools.Components.DatabasesEditor {
/// <summary>
/// Компонент для настройки всех параметров в одном месте
/// </summary>
public class DatabasesEditorFrame : UserControl, IAdminGUIElement {  
    /// <summary>
    /// Создатель базы данных
    /// </summary>
    private readonly DatabaseCreatorThread creator;
    /// <summary>
    /// Shared model holding the connection list. It is assigned in Initialize, read by every grid
    /// and button handler, and cleared in Dispose after its state event is unsubscribed.
    /// </summary>
    private DataModel dataModel;

    /// <summary>
    /// Метод для переподключения
    /// </summary>
    private readonly Action reConnectMethod = () => DbOdsLiftingProgressForm.SafeReConnect(System.Windows.Forms.Application.OpenForms[0]);
    /// <summary>
    /// May be null, in which case SetStateMenuMainForm only toggles the connection editor.
    /// </summary>
    private DatabaseSettings.Components.IGuiElementHolder holder;

    /// <summary>
    /// Runs before the public constructor body, so the creator and its state handler exist before
    /// Initialize and before any creation can start.
    /// </summary>
    private DatabasesEditorFrame() {
      InitializeComponent();
      creator = new DatabaseCreatorThread();
      creator.ChangeState += creator_ChangeState;
    }

    public DatabasesEditorFrame(IGuiElementHolder holder, DataModel model, ButtonTypes okCancelType)
      : this() {
      this.holder = holder;
      Initialize(holder, model, okCancelType);
      toolTip.SetToolTip(btnAddConnection, LocString.KeyToString("@+AddConnectionToolTip"));
      toolTip.SetToolTip(btnEditConnection, LocString.KeyToString("@+EditConnectionToolTip"));
      toolTip.SetToolTip(btnDeleteConnection, LocString.KeyToString("@+DeleteConnectionToolTip"));
      toolTip.SetToolTip(btnApplyConnection, LocString.KeyToString("@+ApplyConnectionToolTip"));
      btnApplyConnection.Image = Resources.database_go;
      btnDeleteConnection.Image = Resources.database_delete;
      btnEditConnection.Image = Resources.database_edit;
      btnAddConnection.Image = Resources.database_add1;
    }

    /// <summary>
    /// Wires the embedded editor to the model, fills the grid, proposes a path for a new database
    /// next to the current one, and subscribes to connection state changes.
    /// </summary>
    private void Initialize(DatabaseSettings.Components.IGuiElementHolder holder, DataModel model, ButtonTypes okCancelType) {
      dataModel = model;
      connectionEditorFrame.Initialize(holder, dataModel, okCancelType, reConnectMethod);
      // dataModel must already be set here, because RefreshView reads it to fill the grid.
      InitializeAdditionalConnections();
      string path = dataModel.DataBasePath;
      try {
        // For example, a DataBasePath of C:\Db\main.fdb gives C:\Db. An empty path uses the
        // default database directory, and a path that GetDirectoryName rejects with an exception
        // falls back to it as well.
        path = string.IsNullOrEmpty(path) ? Configuration.DatabaseDirDefault : Path.GetDirectoryName(path);
      } catch (Exception) {
        path = Configuration.DatabaseDirDefault;
      }
      // GetDirectoryName returns null for a root path such as C:\, so the default directory is
      // used in that case too.
      var dbDir = path ?? Configuration.DatabaseDirDefault;
      // With the example above, the text box shows C:\Db\NEW.FDB.
      string defaultNewDatabase = Path.Combine(dbDir, "NEW.FDB");
      txtNewDatabasePath.Text = defaultNewDatabase;
      // Removed again in Dispose; until then the model's event holds a reference to this control.
      model.OnConfigurationConnectionStateChanged += DbConnectConnectChanged;
    }

    /// <summary>
    /// Rebuilds the whole grid, which resets the row selection to the default connection.
    /// </summary>
    private void DbConnectConnectChanged() {
      RefreshView();
    }

    private void InitializeAdditionalConnections() {
      InitializeGrid(connectionsGrid);
      RefreshView();
    }

    /// <summary>
    /// Lets the embedded editor set cancel to stop the holder from finalizing.
    /// </summary>
    public void BeforeFinalize(ref bool cancel) {
      connectionEditorFrame.BeforeFinalize(ref cancel);
    }

    public UserControl GetCurrentControl() {
      return this;
    }

    public void InfoToControls() {
      connectionEditorFrame.InfoToControls();
    }

    public ShowType GetShowType() {
      return ShowType.File;
    }

    /// <summary>
    /// Reached for the Runing state. Disabling the button keeps a second creation from being
    /// started while one is running.
    /// </summary>
    private void SetCreatingDBState() {
      newDatabaseResultLabel.ForeColor = Color.Blue;
      newDatabaseResultLabel.Text = "Создание новой базы данных. Подождите…";
      createButton.Enabled = false;
      this.Invalidate();
    }

    /// <summary>
    /// The finally block re-enables the management control and the editor whether the user answers
    /// No, answers Yes, or SetNewDatabase throws.
    /// </summary>
    private void SetCreatedDBState(string databasePath) {
      try {
        createButton.Enabled = true;
        newDatabaseResultLabel.ForeColor = Color.Green;
        newDatabaseResultLabel.Text = "Новая база данных успешно создана";
        this.Invalidate();
        if (MessageBox.Show("Чистая база данных успешно создана\r\nИзменить настройки подключения для работы с созданной базой данных?",
          "Подключение к новой базе данных…", MessageBoxButtons.YesNo)
            != DialogResult.Yes) {
          return;
        }
        connectionEditorFrame.SetNewDatabase(databasePath, true);
      } finally {
        SetStateMenuMainForm(true);
      }
    }

    /// <summary>
    /// Shows the creator's message in red and re-enables the controls that createButton_Click
    /// disabled.
    /// </summary>
    private void SetErrorDBState(string errorMessage) {
      createButton.Enabled = true;
      newDatabaseResultLabel.ForeColor = Color.Red;
      newDatabaseResultLabel.Text = "Ошибка при создании новой базы данных: " + errorMessage;
      SetStateMenuMainForm(true);
      this.Invalidate();
    }

    /// <summary>
    /// Toggles the holder's management control, when there is one, and the embedded connection
    /// editor, so connection settings can't be changed while a database is being created.
    /// </summary>
    private void SetStateMenuMainForm(bool state) {
      var managementControl = holder?.GetManagementControl();
      if (managementControl != null) managementControl.Enabled = state;
      connectionEditorFrame.Enabled = state;
    }

    private void createButton_Click(object sender, EventArgs e) {
      try {
        // GetDirectoryName throws on an invalid path. That exception lands in the catch below
        // before anything has been disabled.
        string dirPath = Path.GetDirectoryName(txtNewDatabasePath.Text);
        // The answer only decides whether the folder is created; Start is called in both cases.
        if (!Directory.Exists(dirPath))
          if (MessageBox.Show(LocString.KeyToString("@+DirCreationRequest"), LocString.KeyToString("@+DirCreationRequestTitle"), 
              MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
            Directory.CreateDirectory(dirPath);
          }
        // Disabled here and re-enabled only by SetCreatedDBState or SetErrorDBState, once the
        // creator reports a final state.
        SetStateMenuMainForm(false);
        // Server and port are taken from the embedded editor's current fields, and the file path
        // from the text box.
        creator.Start(connectionEditorFrame.GetEditorServerName(), txtNewDatabasePath.Text, connectionEditorFrame.GetEditorServerPort());
      } catch (Exception err) {
        _log.Error("Ошибка при создании новой базы данных или директории для нее", err);
        MessageBox.Show(LocString.KeyToString("@+DirCreationError"), LocString.KeyToString("@+DirCreationErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Invoke re-enters this method synchronously on the UI thread, so the switch below always runs
    /// there. Any state other than the three handled ones throws.
    /// </summary>
    private void creator_ChangeState(DatabaseEventArgs e) {
      if (InvokeRequired) {
        Action<DatabaseEventArgs> cbStateHandler = creator_ChangeState;
        Invoke(cbStateHandler, e);
        return;
      }

      switch (e.State) {
        case DatabaseCreatorState.Runing:
          SetCreatingDBState();
          break;
        case DatabaseCreatorState.Success:
          SetCreatedDBState(e.DatabasePath);
          break;
        case DatabaseCreatorState.Error:
          SetErrorDBState(e.Message);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void LoadConnections(iGrid grid, DataModel dm) {
      grid.BeginUpdate();
      grid.Rows.Clear();

      // Rows follow each item's OrderBy value. Each row's Tag holds the item Id, which
      // GetItemByRow uses to find the item again.
      foreach (ConnectionItem item in dm.Connections.OrderBy(item => item.OrderBy)) {
        iGRow row = grid.Rows.Add();
        row.Tag = item.Id;
        // The default connection is always checked, even when it is inactive.
        row.Cells["useConnection"].Value = item.IsActive || item.IsDefault;
        if (!item.IsActive) {
          row.CellStyle.BackColor = Color.Gainsboro;
        }
        row.Cells["connectionName"].Value = item.Name;
        // The stored connection string is parsed to fill the server, path and port columns.
        var connectionStr = new FbConnectionStringBuilder(item.ConnectionString);
        row.Cells["connectionServer"].Value = connectionStr.DataSource;
        row.Cells["connectionPath"].Value = connectionStr.Database;
        row.Cells["connectionPort"].Value = connectionStr.Port;
        // Coral is applied after the gray used for inactive rows, so an inactive default
        // connection still shows coral and is selected.
        if (item.IsDefault) {
          row.CellStyle.BackColor = Color.Coral;
          row.Selected = true;
        }
      }

      grid.EndUpdate();
    }

    /// <summary>
    /// The column keys here must match the names that LoadConnections writes to. The grid itself is
    /// set read-only in the designer code.
    /// </summary>
    private void InitializeGrid(BaseiGrid grid) {
      grid.GroupBox.Visible = false;
      grid.DefaultCol.AllowGrouping = false;
      grid.DefaultCol.AllowSizing = true;
      grid.DefaultCol.AllowMoving = false;
      // Cells with no value display an empty string.
      grid.DefaultCol.DefaultCellValue = string.Empty;
      grid.BeginUpdate();
      grid.Rows.Clear();
      grid.Cols.Clear();
      iGCol col = grid.Cols.Add("useConnection", LocString.KeyToString("@+UseConnection"));
      col.CellStyle.Type = iGCellType.Check;
      col.CellStyle.ImageAlign = iGContentAlignment.MiddleCenter;
      col.Width = 50;
      iGCol colConnectionName = grid.Cols.Add("connectionName", LocString.KeyToString("@+Name"));
      colConnectionName.SortType = iGSortType.Alphabetic;
      colConnectionName.Width = 170;
      colConnectionName.CellStyle.TextAlign = iGContentAlignment.MiddleLeft;
      colConnectionName.CellStyle.ImageAlign = iGContentAlignment.MiddleLeft;
      iGCol colConnectionServer = grid.Cols.Add("connectionServer", LocString.KeyToString("@+Host"));
      colConnectionServer.CellStyle.TextAlign = iGContentAlignment.MiddleLeft;
      colConnectionServer.SortType = iGSortType.AlphaNatural;
      colConnectionServer.Width = 130;
      iGCol colConnectionPath = grid.Cols.Add("connectionPath", LocString.KeyToString("@+Path_to_DB"));
      colConnectionPath.CellStyle.TextAlign = iGContentAlignment.MiddleLeft;
      colConnectionPath.SortType = iGSortType.AlphaNatural;
      colConnectionPath.Width = 255;
      iGCol colConnectionPort = grid.Cols.Add("connectionPort", LocString.KeyToString("@+Port"));
      colConnectionPort.CellStyle.TextAlign = iGContentAlignment.MiddleCenter;
      colConnectionPort.SortType = iGSortType.Natural;
      colConnectionPort.Width = 70;
      colConnectionPort.AllowGrouping = true;
      grid.EndUpdate();
      grid.InitializeVisual();
    }

    /// <summary>
    /// Changes are committed and the grid is rebuilt only when the dialog returns OK.
    /// </summary>
    private void BtnAddConnectionClick(object sender, EventArgs e) {
      using (ConnectionEditorForm connectionEditorForm = new ConnectionEditorForm(dataModel)) {
        connectionEditorForm.Text = LocString.KeyToString("@+AddConnectionToolTip");
        connectionEditorForm.Icon = Icon.FromHandle(new Bitmap(btnAddConnection.Image).GetHicon());
        if (connectionEditorForm.ShowDialog(this) == DialogResult.OK) {
          dataModel.CommitAdditionalConnectionsList();
          RefreshView();
        }
      }
    }

    private void RefreshView() {
      LoadConnections(connectionsGrid, dataModel);
    }

    /// <summary>
    /// Finds the model item whose Id equals the row's Tag and yields null when none matches; each
    /// caller treats null as nothing selected.
    /// </summary>
    private ConnectionItem GetItemByRow(iGRow igrow) {
      return igrow.Return(row => dataModel.Connections.FirstOrDefault(item => item.Id.Equals(row.Tag)));
    }

    /// <summary>
    /// For the default connection, the new name is pushed to the DB manager and the main editor is
    /// reloaded. Other items are saved through the model's additional connections list.
    /// </summary>
    private void BtnEditConnectionClick(object sender, EventArgs e) {
      var row = connectionsGrid.CurRow;
      ConnectionItem item = GetItemByRow(row);
      if (item == null) return;
      using (ConnectionEditorForm connectionEditorForm = new ConnectionEditorForm(dataModel, item, item.IsDefault)) {
        connectionEditorForm.Text = LocString.KeyToString("@+EditConnectionToolTip");
        connectionEditorForm.Icon = Icon.FromHandle(new Bitmap(btnEditConnection.Image).GetHicon());
        if (connectionEditorForm.ShowDialog(this) == DialogResult.OK) {
          if (item.IsDefault) {
            var mgr = DBManager.Instance;
            mgr.ConnectionName = item.Name;
            mgr.CommitConnectionName();
            connectionEditorFrame.InfoToControls();
          } else {
            dataModel.CommitAdditionalConnectionsList();
          }
          RefreshView();
        }
      }
    }

    private void BtnDeleteConnectionClick(object sender, EventArgs e) {
      var row = connectionsGrid.CurRow;
      ConnectionItem item = GetItemByRow(row);
      if (item == null) return;
      // The default connection is refused here and can only be changed on the main tab.
      if (item.IsDefault) {
        Core.MessageBox.Show(LocString.KeyToString("@+CanNotDeleteMainConnection"), LocString.KeyToString("@+DeleteConnectionCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      if (Core.MessageBox.Show(LocString.KeyToString("@+SureDeleteConnection"), LocString.KeyToString("@+DeleteConnectionCaption"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;
      // The item is removed from the model and committed, then the grid is rebuilt from the model.
      dataModel.Connections.Remove(item);
      dataModel.CommitAdditionalConnectionsList();
      RefreshView();
    }

    /// <summary>
    /// After confirmation, makes the selected additional connection the main one.
    /// </summary>
    private void BtnApplyConnectionClick(object sender, EventArgs e) {
      var row = connectionsGrid.CurRow;
      ConnectionItem item = GetItemByRow(row);
      if (item == null) return;
      if (item.IsDefault) {
        Core.MessageBox.Show(LocString.KeyToString("@+CanNotApplyMainConnection"), LocString.KeyToString("@+DeleteConnectionCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      if (Core.MessageBox.Show((LocString.KeyToString("@+SureApplyConnection")), LocString.KeyToString("@+ApplyConnectionCaption"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;

      try {
        // Searches the grid rows, not the model, for the item marked default.
        var defaultItem = connectionsGrid.Rows.Cast<iGRow>().Select(GetItemByRow).FirstOrDefault(conn => conn.Return(con => con.IsDefault));
        // The selected entry's values are saved first because the item is overwritten below.
        string dataSource = item.ConnectionString;
        string name = item.Name;
        if (defaultItem != null) {
          // The selected entry takes the current main connection's string and name, so after the
          // swap it holds the previous main connection's values.
          item.ConnectionString = defaultItem.ConnectionString;
          item.Name = defaultItem.Name;
        }
        // The saved values, not the item's new ones, are passed to ChangeConnection along with the
        // reconnect action.
        dataModel.ChangeConnection(dataSource, name, reConnectMethod);
      } catch (DatabaseConnectionException) {
        MessageBox.Show(LocString.KeyToString("@+DBConnectionError"), LocString.KeyToString("@+ConnectionErrorCaption"), MessageBoxButtons.OK,
          MessageBoxIcon.Error);
      }

      // так как выбранное подключение изменено в редакторе, то его нужно согласовать с инф. компонентом
      connectionEditorFrame.InfoToControls();
      RefreshView();
    }

    /// <summary>
    /// Forwarded to the embedded editor, which holds the values.
    /// </summary>
    public void ConvertAnalogValues() {
      connectionEditorFrame.ConvertAnalogValues();
    }

    /// <summary>
    /// Освобождает неуправляемые ресурсы, используемые базовыми типами, и освобождает по усмотрению пользователя управляемые ресурсы.
    /// </summary>
    ///
    /// <param name="disposing">true - освобождает управляемые и неуправляемые ресурсы; false - освобождает только неуправляемые ресурсы.</param>
    protected override void Dispose(bool disposing) {
      // Unsubscribing before clearing the field stops the model from calling RefreshView on a
      // disposed control.
      if (disposing) {
        components.SafeDispose();
        if (dataModel != null) {
          dataModel.OnConfigurationConnectionStateChanged -= DbConnectConnectChanged;
          dataModel = null;
        }
      }
      base.Dispose(disposing);
    }

    #region Code generated by designer

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;
    /// <summary>
    /// Embedded editor for the main connection; most interface calls on this frame are forwarded to
    /// it.
    /// </summary>
    private ConnectionEditorFrame connectionEditorFrame;
    private GroupBox newDatabaseGroupBox;
    private TextBox infoTextBox;
    private Button createButton;
    private TextBox txtNewDatabasePath;
    private Label newDatabaseLabel;
    private Label newDatabaseResultLabel;
    private GroupBox connectionGroupBox;
    private TabControl tabControl1;
    private TabPage tabPage1;
    private TabPage tabPage2;
    /// <summary>
    /// Read-only grid of connections whose row Tags hold ConnectionItem Ids.
    /// </summary>
    private BaseiGrid connectionsGrid;
    private Button btnApplyConnection;
    private Button btnDeleteConnection;
    private Button btnEditConnection;
    private Button btnAddConnection;
    private ToolTip toolTip;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabasesEditorFrame));
      this.newDatabaseGroupBox = new System.Windows.Forms.GroupBox();
      this.newDatabaseResultLabel = new System.Windows.Forms.Label();
      this.createButton = new System.Windows.Forms.Button();
      this.txtNewDatabasePath = new System.Windows.Forms.TextBox();
      this.newDatabaseLabel = new System.Windows.Forms.Label();
      this.infoTextBox = new System.Windows.Forms.TextBox();
      this.connectionGroupBox = new System.Windows.Forms.GroupBox();
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.connectionEditorFrame = new DatabaseSettings.Components.ConnectionEditor.ConnectionEditorFrame();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.btnApplyConnection = new System.Windows.Forms.Button();
      this.btnDeleteConnection = new System.Windows.Forms.Button();
      this.btnEditConnection = new System.Windows.Forms.Button();
      this.btnAddConnection = new System.Windows.Forms.Button();
      this.connectionsGrid = new Telvanor.GUI.Common.iGridEnvironment.BaseiGrid();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.newDatabaseGroupBox.SuspendLayout();
      this.connectionGroupBox.SuspendLayout();
      this.tabControl1.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.tabPage2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.connectionsGrid)).BeginInit();
      this.SuspendLayout();
      // 
      // newDatabaseGroupBox
      // 
      this.newDatabaseGroupBox.Controls.Add(this.newDatabaseResultLabel);
      this.newDatabaseGroupBox.Controls.Add(this.createButton);
      this.newDatabaseGroupBox.Controls.Add(this.txtNewDatabasePath);
      this.newDatabaseGroupBox.Controls.Add(this.newDatabaseLabel);
      this.newDatabaseGroupBox.Controls.Add(this.infoTextBox);
      this.newDatabaseGroupBox.Location = new System.Drawing.Point(3, 183);
      this.newDatabaseGroupBox.Name = "newDatabaseGroupBox";
      this.newDatabaseGroupBox.Padding = new System.Windows.Forms.Padding(14);
      this.newDatabaseGroupBox.Size = new System.Drawing.Size(513, 174);
      this.newDatabaseGroupBox.TabIndex = 1;
      this.newDatabaseGroupBox.TabStop = false;
      this.newDatabaseGroupBox.Text = "Создание чистой базы данных";
      // 
      // newDatabaseResultLabel
      // 
      this.newDatabaseResultLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.newDatabaseResultLabel.BackColor = System.Drawing.SystemColors.Control;
      this.newDatabaseResultLabel.ForeColor = System.Drawing.Color.Blue;
      this.newDatabaseResultLabel.Location = new System.Drawing.Point(17, 128);
      this.newDatabaseResultLabel.Name = "newDatabaseResultLabel";
      this.newDatabaseResultLabel.Size = new System.Drawing.Size(398, 36);
      this.newDatabaseResultLabel.TabIndex = 7;
      // 
      // createButton
      // 
      this.createButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.createButton.Location = new System.Drawing.Point(421, 128);
      this.createButton.Name = "createButton";
      this.createButton.Size = new System.Drawing.Size(75, 23);
      this.createButton.TabIndex = 6;
      this.createButton.Text = "Создать";
      this.createButton.UseVisualStyleBackColor = true;
      this.createButton.Click += new System.EventHandler(this.createButton_Click);
      // 
      // txtNewDatabasePath
      // 
      this.txtNewDatabasePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtNewDatabasePath.Location = new System.Drawing.Point(214, 102);
      this.txtNewDatabasePath.Name = "txtNewDatabasePath";
      this.txtNewDatabasePath.Size = new System.Drawing.Size(282, 20);
      this.txtNewDatabasePath.TabIndex = 5;
      // 
      // newDatabaseLabel
      // 
      this.newDatabaseLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.newDatabaseLabel.Location = new System.Drawing.Point(17, 102);
      this.newDatabaseLabel.Name = "newDatabaseLabel";
      this.newDatabaseLabel.Size = new System.Drawing.Size(191, 17);
      this.newDatabaseLabel.TabIndex = 4;
      this.newDatabaseLabel.Text = "Путь создания чистой базы данных:";
      // 
      // infoTextBox
      // 
      this.infoTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.infoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.infoTextBox.Enabled = false;
      this.infoTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.infoTextBox.Location = new System.Drawing.Point(20, 16);
      this.infoTextBox.Multiline = true;
      this.infoTextBox.Name = "infoTextBox";
      this.infoTextBox.ReadOnly = true;
      this.infoTextBox.Size = new System.Drawing.Size(476, 76);
      this.infoTextBox.TabIndex = 0;
      this.infoTextBox.Text = resources.GetString("infoTextBox.Text");
      // 
      // connectionGroupBox
      // 
      this.connectionGroupBox.Controls.Add(this.tabControl1);
      this.connectionGroupBox.Location = new System.Drawing.Point(3, 3);
      this.connectionGroupBox.Name = "connectionGroupBox";
      this.connectionGroupBox.Size = new System.Drawing.Size(513, 177);
      this.connectionGroupBox.TabIndex = 8;
      this.connectionGroupBox.TabStop = false;
      this.connectionGroupBox.Text = "Настройки подключения";
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPage1);
      this.tabControl1.Controls.Add(this.tabPage2);
      this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl1.Location = new System.Drawing.Point(3, 16);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(507, 158);
      this.tabControl1.TabIndex = 1;
      // 
      // tabPage1
      // 
      this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
      this.tabPage1.Controls.Add(this.connectionEditorFrame);
      this.tabPage1.Location = new System.Drawing.Point(4, 22);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(499, 132);
      this.tabPage1.TabIndex = 0;
      this.tabPage1.Text = "Основное";
      // 
      // connectionEditorFrame
      // 
      this.connectionEditorFrame.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.connectionEditorFrame.Dock = System.Windows.Forms.DockStyle.Fill;
      this.connectionEditorFrame.Location = new System.Drawing.Point(0, 5);
      this.connectionEditorFrame.MinimumSize = new System.Drawing.Size(455, 112);
      this.connectionEditorFrame.Name = "connectionEditorFrame";
      this.connectionEditorFrame.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
      this.connectionEditorFrame.Size = new System.Drawing.Size(499, 121);
      this.connectionEditorFrame.TabIndex = 0;
      // 
      // tabPage2
      // 
      this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
      this.tabPage2.Controls.Add(this.btnApplyConnection);
      this.tabPage2.Controls.Add(this.btnDeleteConnection);
      this.tabPage2.Controls.Add(this.btnEditConnection);
      this.tabPage2.Controls.Add(this.btnAddConnection);
      this.tabPage2.Controls.Add(this.connectionsGrid);
      this.tabPage2.Location = new System.Drawing.Point(4, 22);
      this.tabPage2.Name = "tabPage2";
      this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage2.Size = new System.Drawing.Size(499, 132);
      this.tabPage2.TabIndex = 1;
      this.tabPage2.Text = "Дополнительные";
      // 
      // btnApplyConnection
      // 
      this.btnApplyConnection.Location = new System.Drawing.Point(473, 75);
      this.btnApplyConnection.Name = "btnApplyConnection";
      this.btnApplyConnection.Size = new System.Drawing.Size(24, 24);
      this.btnApplyConnection.TabIndex = 8;
      this.btnApplyConnection.UseVisualStyleBackColor = true;
      this.btnApplyConnection.Click += new System.EventHandler(this.BtnApplyConnectionClick);
      // 
      // btnDeleteConnection
      // 
      this.btnDeleteConnection.Location = new System.Drawing.Point(473, 51);
      this.btnDeleteConnection.Name = "btnDeleteConnection";
      this.btnDeleteConnection.Size = new System.Drawing.Size(24, 24);
      this.btnDeleteConnection.TabIndex = 7;
      this.btnDeleteConnection.UseVisualStyleBackColor = true;
      this.btnDeleteConnection.Click += new System.EventHandler(this.BtnDeleteConnectionClick);
      // 
      // btnEditConnection
      // 
      this.btnEditConnection.Location = new System.Drawing.Point(473, 27);
      this.btnEditConnection.Name = "btnEditConnection";
      this.btnEditConnection.Size = new System.Drawing.Size(24, 24);
      this.btnEditConnection.TabIndex = 6;
      this.btnEditConnection.UseVisualStyleBackColor = true;
      this.btnEditConnection.Click += new System.EventHandler(this.BtnEditConnectionClick);
      // 
      // btnAddConnection
      // 
      this.btnAddConnection.Location = new System.Drawing.Point(473, 3);
      this.btnAddConnection.Name = "btnAddConnection";
      this.btnAddConnection.Size = new System.Drawing.Size(24, 24);
      this.btnAddConnection.TabIndex = 5;
      this.btnAddConnection.UseVisualStyleBackColor = true;
      this.btnAddConnection.Click += new System.EventHandler(this.BtnAddConnectionClick);
      // 
      // connectionsGrid
      // 
      this.connectionsGrid.ColorScheme = Telvanor.GUI.Common.iGridEnvironment.iGridColorScheme.DEFAULT_SCHEME;
      this.connectionsGrid.Location = new System.Drawing.Point(3, 3);
      this.connectionsGrid.Name = "connectionsGrid";
      this.connectionsGrid.ReadOnly = true;
      this.connectionsGrid.RowMode = true;
      this.connectionsGrid.RowSelectionInCellMode = TenTec.Windows.iGridLib.iGRowSelectionInCellModeTypes.CurRowCurrentBandCell;
      this.connectionsGrid.SelCellsBackColor = System.Drawing.Color.Moccasin;
      this.connectionsGrid.SelCellsForeColor = System.Drawing.Color.Black;
      this.connectionsGrid.SelRowsBackColorNoFocus = System.Drawing.Color.BlanchedAlmond;
      this.connectionsGrid.Size = new System.Drawing.Size(470, 127);
      this.connectionsGrid.TabIndex = 0;
      this.connectionsGrid.UIStrings.GroupBoxHintText = "@+iGrid_GroupBoxHintText";
      this.connectionsGrid.UIStrings.SearchWindowLabelNext = "@+SearchWindowLabelNext";
      this.connectionsGrid.UIStrings.SearchWindowLabelPrev = "@+SearchWindowLabelPrev";
      this.connectionsGrid.UseBaseRightClickBehaviour = true;
      // 
      // DatabasesEditorFrame
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.newDatabaseGroupBox);
      this.Controls.Add(this.connectionGroupBox);
      this.MinimumSize = new System.Drawing.Size(517, 370);
      this.Name = "DatabasesEditorFrame";
      this.Size = new System.Drawing.Size(517, 370);
      this.newDatabaseGroupBox.ResumeLayout(false);
      this.newDatabaseGroupBox.PerformLayout();
      this.connectionGroupBox.ResumeLayout(false);
      this.tabControl1.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.tabPage2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.connectionsGrid)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// Logger named after the declaring type, used when creating the directory or the database
    /// fails in createButton_Click.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType);
  }
}
