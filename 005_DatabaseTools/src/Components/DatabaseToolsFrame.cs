/*
 * Shows and edits a database backup plan and its cleanup limits, and runs one-off delete scripts
 * against the database. The constructor builds the controls, wires every input to the "changed"
 * indicator and decides whether the analog-value conversion tab stays. InfoToControls must run
 * before Apply, Cancel, Restore, Copy or BeforeFinalize, because it creates the controller and
 * registers this frame as its view. The controller pushes plans through SetPlan and connection
 * states through StateUpdated, possibly from other threads; both marshal to the UI thread. Apply
 * writes the inputs back into the shared plan object and hands it to the controller, while the
 * delete buttons bypass the controller and run SQL directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DatabaseManager;
using DatabaseSettings.Components;
using DbComparer.ScriptExecutor;
using Localization;
using Localization.Attributes;
using log4net;
using ConfigurationBackup.CommonBackup;
using Core.SApi;

namespace DatabaseTools.Components
{
    /// <summary>
    /// Фрейм для работы с настройками резервного копирования и проведением резервного копирования базы данных
    /// </summary>
    public class DatabaseToolsFrame : UserControl, IAdminGUIElement, IDatabaseToolsView
    {
        /// <summary> Атрибут для указания цвета текста. </summary>
        private class TextColorAttribute : Attribute
        {
            /// <summary> Конструктор. </summary>
            /// <param name="textColorName"> Цвет текста в виде строки. </param>
            public TextColorAttribute(string textColorName)
            {
                // Color.FromName does not throw on an unknown name; it returns a color that is not
                // a known color and has zero ARGB. The enum below passes names built with
                // nameof(Color.X), so each one resolves to a real color.
                TextColor = Color.FromName(textColorName);
            }

            /// <summary> Цвет текста. </summary>
            public Color TextColor { get; }
        }

        /// <summary> Возможные режимы отображения сообщений в верхнем блоке </summary>
        private enum TopPanelMode
        {
            /// <summary> Отображение пустого сообщения (пустая строка, хранилище бэкапов выбрано, сервер служб доступен) </summary>
            [Description("")]
            [TextColor(nameof(Color.Black))]
            Empty,

            /// <summary> Сервер служб недоступен и режим, в котором служба резервного копирования не выбрана. </summary>
            [DescriptionLoc("@+DatabaseToolsFrame.NoServerBacup")]
            [TextColor(nameof(Color.Red))]
            BackupServerUnavailable,

            /// <summary> Сервер служб находится в режиме, в котором директория хранения резервных копий еще не выбрана. </summary>
            [DescriptionLoc("@+DatabaseToolsFrame.noBacupDir")]
            [TextColor(nameof(Color.Red))]
            BackupPathNotSpecified,

            /// <summary> Сервер служб находится в режиме, в котором идет попытка соединения со службой резервного копирования при первом подключении. </summary>
            [DescriptionLoc("@+DatabaseToolsFrame.StatusRequest")]
            [TextColor(nameof(Color.Blue))]
            TryToConnectBackupServer
        }

        /// <summary> Класс блокировщика и разблокировщика контрола. </summary>
        private class EditLocker : IDisposable
        {
            /// <summary> Контрол, для которого надо блокировать режим редактирования свойств. </summary>
            private readonly DatabaseToolsFrame frame;

            /// <summary> Конструктор. </summary>
            /// <param name="frame"> Родительский контрол. </param>
            public EditLocker(DatabaseToolsFrame frame)
            {
                // The locker only toggles a flag on the frame, so the frame must outlive it; use
                // it in a using block so the flag is cleared even if an exception is thrown.
                this.frame = frame;

                // While this flag is set, PropertiesHasChanged returns early, so programmatic
                // writes to the inputs do not mark the form as edited.
                this.frame.isEditLocked = true;
            }

            /// <summary> Разблокировщик. </summary>
            public void Dispose()
            {
                // Dispose clears the flag unconditionally rather than restoring a previous value.
                this.frame.isEditLocked = false;
            }
        }

        /// <summary> Логгер. </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary> Путь базы данных. </summary>
        private readonly string databasePath;

        /// <summary> Сервер базы данных. </summary>
        private readonly string databaseServer;

        /// <summary> Контроллер. </summary>
        private DatabaseToolsController controller;

        /// <summary> Параметры хранилища. </summary>
        private StoreDataProxy storeProxy;

        /// <summary> Текущий план резервного копирования. </summary>
        private BackupPlan plan;

        /// <summary> Доступность контроллера. </summary>
        private bool enableController;

        /// <summary> Задана ли директория резервных копий. </summary>
        private bool enableBackupDir;

        /// <summary> Счетчик устройств. </summary>
        private int maxDev;

        /// <summary> Заблокирован ли режим редактирования. </summary>
        private bool isEditLocked;

        /// <summary> Текущий режим отображения сообщений в верхнем блоке. </summary>
        private TopPanelMode topPanelMode;

        /// <summary>
        /// Designer-created controls, all built in InitializeComponent. The inputs named txt... are
        /// DropDownList combo boxes, not text boxes. lblNoBacupDir is a read-only, borderless
        /// TextBox used as the message line in the top panel, and SetTopPanelMode drives it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupDatabase;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageCleanEvents;
        private System.Windows.Forms.TabPage tabPageCleanTraffic;
        private System.Windows.Forms.CheckBox chkSwithcedOn;
        private System.Windows.Forms.PropertyGrid pgSchedule;
        private System.Windows.Forms.PropertyGrid pgStore;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chbIsCleanByCountEnabled;
        private System.Windows.Forms.CheckBox chbIsCleanByDateEnabled;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.SplitContainer splitDatabase;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button cmdRestore;
        private System.Windows.Forms.GroupBox grpBoxCopyDbImmediately;
        private System.Windows.Forms.Button btnCopyDbImmediately;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.GroupBox groupApply;
        private System.Windows.Forms.Label lblHasChanged;
        private System.Windows.Forms.Button cdmApply;
        private System.Windows.Forms.Button cdmCancel;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ComboBox txtMaxEventsYears;
        private System.Windows.Forms.ComboBox txtMaxEventsCount;
        private System.Windows.Forms.Button btnDelTrafficPRO;
        private System.Windows.Forms.CheckBox chbIsCleanTrafficByTimeEnabled;
        private System.Windows.Forms.ComboBox txtMaxTrafficHours;
        private System.Windows.Forms.Label lblMaxTrafficHours;
        private System.Windows.Forms.TabPage tabPageCleanStates;
        private System.Windows.Forms.CheckBox chbIsCleanStatesByMonthsEnabled;
        private System.Windows.Forms.ComboBox txtMaxStatesMonths;
        private System.Windows.Forms.Label lblMaxStatesMonths;
        private System.Windows.Forms.Button btnDeleteStates;
        private System.Windows.Forms.TabPage tabPageCleanGraphHistory;
        private System.Windows.Forms.Button btnDeleteGraphHistory;
        private System.Windows.Forms.Label lblMaxGraphHistoryMonths;
        private System.Windows.Forms.ComboBox txtMaxGraphHistoryMonths;
        private System.Windows.Forms.CheckBox chbIsCleanGraphHistoryByMonthsEnabled;
        private System.Windows.Forms.TextBox lblNoBacupDir;
        private System.Windows.Forms.TabPage tabPageConvertАnalogValues;
        private System.Windows.Forms.Button convertAnalogValuesButton;
        private System.Windows.Forms.TabPage tabPageCleanTrafficMMPI;
        private System.Windows.Forms.Label lbCleanTrafficMmpi;
        private System.Windows.Forms.ComboBox txtMaxTrafficMmpiHours;
        private System.Windows.Forms.CheckBox chbIsCleanTrafficMmpiByTimeEnabled;
        private System.Windows.Forms.Button btnCleanTrafficMmpi;

        /// <summary> Установка режима отображения сообщений в верхней части контрола. </summary>
        /// <param name="mode"> Режим отображения. </param>
        private void SetTopPanelMode(TopPanelMode mode)
        {
            // The mode is stored so InitializeComponentStringsLoc can show it again after
            // localization.
            this.topPanelMode = mode;
            // The text comes from the mode's description attribute; Empty has an empty
            // description, which clears the message line.
            this.lblNoBacupDir.Text = mode.GetDescription(null);

            // Reads the TextColorAttribute declared on the enum member. For example,
            // TryToConnectBackupServer yields Color.Blue.
            TextColorAttribute attribute = mode.GetEnumAttribute<TopPanelMode, TextColorAttribute>();

            // If no attribute is found, red is used, which matches the designer's default for this
            // box.
            this.lblNoBacupDir.ForeColor = attribute?.TextColor ?? Color.Red;
        }

        /// <summary> Параметры резервного копирования. </summary>
        private readonly BackupPropsProxy backupProps = new BackupPropsProxy();

        /// <summary> Исполнитель скриптов. </summary>
        private readonly ScriptExecutor executor = new ScriptExecutor();

        /// <summary>
        /// Значение, показывающее первый ли раз был выполнен запрос состояния сервера конфигурации.
        /// </summary>
        private bool isFirstTime = true;

        /// <summary> Конструктор. </summary>
        private DatabaseToolsFrame()
        {
            // This must run first, because every line below dereferences controls that
            // InitializeComponent creates.
            this.InitializeComponent();

            // Обработка событий изменения значения для свойств
            this.txtMaxEventsCount.TextChanged += (sender, args) => this.PropertiesHasChanged();
            // Both TextChanged and SelectedIndexChanged are hooked for each combo box. One user
            // pick can therefore call PropertiesHasChanged twice, which is harmless because it
            // only shows the Apply group.
            this.txtMaxEventsCount.SelectedIndexChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxEventsYears.TextChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxEventsYears.SelectedIndexChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxTrafficHours.TextChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxTrafficHours.SelectedIndexChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxStatesMonths.TextChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxStatesMonths.SelectedIndexChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxGraphHistoryMonths.TextChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxGraphHistoryMonths.SelectedIndexChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxTrafficMmpiHours.TextChanged += (sender, args) => this.PropertiesHasChanged();
            this.txtMaxTrafficMmpiHours.SelectedIndexChanged += (sender, args) => this.PropertiesHasChanged();

            // Each cleanup checkbox marks the form as changed. During SetPlan these events still
            // fire, but the edit lock suppresses them.
            this.chbIsCleanByCountEnabled.CheckedChanged += (sender, args) => this.PropertiesHasChanged();
            this.chbIsCleanByDateEnabled.CheckedChanged += (sender, args) => this.PropertiesHasChanged();
            this.chbIsCleanTrafficByTimeEnabled.CheckedChanged += (sender, args) => this.PropertiesHasChanged();
            this.chbIsCleanStatesByMonthsEnabled.CheckedChanged += (sender, args) => this.PropertiesHasChanged();
            this.chbIsCleanGraphHistoryByMonthsEnabled.CheckedChanged += (sender, args) => this.PropertiesHasChanged();
            this.chbIsCleanTrafficMmpiByTimeEnabled.CheckedChanged += (sender, args) => this.PropertiesHasChanged();

            // This replaces the designer's placeholder text with the empty message before any
            // server state is known.
            this.SetTopPanelMode(TopPanelMode.Empty);

            // The grid handlers mark the form as changed and then refresh their grid so that
            // values derived from the edited property are redrawn.
            this.pgStore.PropertyValueChanged += (this.PgStoreOnPropertyValueChanged);
            this.pgSchedule.PropertyValueChanged += (this.PgScheduleOnPropertyValueChanged);
            // The backup on/off checkbox joins the same changed-tracking as the cleanup inputs.
            this.chkSwithcedOn.CheckedChanged += (sender, args) => this.PropertiesHasChanged();

            // Определяем: нужно ли преобразовывать аналоговые значения для устройств конвертера аналоговых значений
            bool isNeedConvert;

            // Any failure while reading the conversion setting is logged and treated as "no
            // conversion needed", so the frame can still be built.
            try
            {
                // The true argument is passed through unchanged; its meaning lies in
                // DataBaseUtils.
                isNeedConvert = DataBaseUtils.GetAnalogValueConvert(true);
            }
            catch (Exception e)
            {
                log.Error(e);

                isNeedConvert = false;
            }

            // In the no-conversion case the constructor returns early, so maxDev keeps its default
            // of 0. The convert button is then unreachable because its tab is removed.
            if (!isNeedConvert)
            {
                // Setting Parent to null detaches the tab page from tabControl1, which hides it
                // without disposing it.
                this.tabPageConvertАnalogValues.Parent = null;
                // The early return also skips GetMaxDevicesID, so that call happens only when
                // conversion may be needed.
                return;
            }

            // Определяем: существует ли в файле настроек параметр счетчика устройств
            this.maxDev = DataBaseUtils.GetMaxDevicesID();

            // Если в файле настроек параметр счетчика устройств не существует
            if (this.maxDev < 1)
            {
                // Если в базе данных не существует устройств конвертера, делаем вывод, 
                // что конвертировать аналоговые значения не нужно, и заносим этот вывод в файл настроек
                if (this.maxDev == 0)
                {
                    // A device count of exactly 0 is persisted as the value "2" for
                    // ConvertAnalogValues. A negative count only hides the tab and writes nothing.
                    DataBaseUtils.SetModelParameter("ConvertAnalogValues", "2");
                }

                // For any count below 1 the tab is hidden. A count of 1 or more keeps the tab and
                // stores the count in maxDev for the later conversion.
                this.tabPageConvertАnalogValues.Parent = null;
            }
        }

        /// <summary> Событие изменения значений. </summary>
        /// <param name="o"> Отправитель события. </param>
        /// <param name="args"> Аргументы события. </param>
        private void PgStoreOnPropertyValueChanged(object o, PropertyValueChangedEventArgs args)
        {
            // The changed flag is raised before the refresh, so the indicator appears even if the
            // refresh redraws nothing.
            this.PropertiesHasChanged();

            // The refresh re-reads the store proxy, so properties that depend on the edited one
            // show their new values.
            this.pgStore.Refresh();
        }

        /// <summary> Событие изменения значений. </summary>
        /// <param name="o"> Отправитель события. </param>
        /// <param name="args"> Аргументы события. </param>
        private void PgScheduleOnPropertyValueChanged(object o, PropertyValueChangedEventArgs args)
        {
            // Same sequence as the store grid: mark the form as changed, then redraw the schedule
            // properties.
            this.PropertiesHasChanged();

            this.pgSchedule.Refresh();
        }

        /// <summary> Обработчик локализации события </summary>
        [Obfuscation(Exclude = true)]
        protected void InitializeComponentStringsLoc()
        {
            // Runs from OnCreateControl, after the constructor. The lblNoBacupDir line below
            // shows the current top panel mode again.
            this.groupDatabase.Text = LocString.KeyToString("@+DatabaseToolsFrame.DatabaseBacup");
            // Each control's caption is replaced with the localized string for its key,
            // overwriting the designer's text.
            this.chbIsCleanByCountEnabled.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanByCountEnabled");
            this.chbIsCleanByDateEnabled.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanByDateEnabled");
            this.label2.Text = LocString.KeyToString("@+DatabaseToolsFrame.NumberOfYears");
            this.tabPageCleanTraffic.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanTraffic");
            this.lblMaxTrafficHours.Text = LocString.KeyToString("@+DatabaseToolsFrame.MaxTrafficHours");
            this.chbIsCleanTrafficByTimeEnabled.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanTrafficByTimeEnabled");
            this.btnDelTrafficPRO.Text = LocString.KeyToString("@+DatabaseToolsFrame.DelTrafficPRO");
            this.tabPageCleanStates.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanStates");
            this.btnDeleteStates.Text = LocString.KeyToString("@+DatabaseToolsFrame.DeleteStates");
            this.lblMaxStatesMonths.Text = LocString.KeyToString("@+DatabaseToolsFrame.MaxStatesMonths");
            this.chbIsCleanStatesByMonthsEnabled.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanStatesByMonthsEnabled");
            this.tabPageCleanGraphHistory.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanGraphHistory");
            this.btnDeleteGraphHistory.Text = LocString.KeyToString("@+DatabaseToolsFrame.DeleteGraphHistory");
            this.chbIsCleanGraphHistoryByMonthsEnabled.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanGraphHistoryByMonthsEnabled");
            this.groupBox1.Text = LocString.KeyToString("@+DatabaseToolsFrame.RestoreMaster");
            this.cmdRestore.Text = LocString.KeyToString("@+DatabaseToolsFrame.StartRestore");
            this.btnCopyDbImmediately.Text = LocString.KeyToString("@+DatabaseToolsFrame.CopyDbImmediately");
            this.groupBox2.Text = LocString.KeyToString("@+DatabaseToolsFrame.ServiceStatus");
            // The status label is reset to the request text each time this runs. A status already
            // set by StateUpdated before the handle was created is therefore overwritten until the
            // next state arrives.
            this.lblStatus.Text = LocString.KeyToString("@+DatabaseToolsFrame.StatusRequest");
            this.groupApply.Text = LocString.KeyToString("@+DatabaseToolsFrame.ApplySettings");
            // Apply and Cancel use shared keys rather than DatabaseToolsFrame-specific ones.
            this.cdmApply.Text = LocString.KeyToString("@+Apply");
            this.cdmCancel.Text = LocString.KeyToString("@+Отмена");
            this.SetTopPanelMode(this.topPanelMode);
            this.tabPageConvertАnalogValues.Text = LocString.KeyToString("@+ConvertAnalogValuesPage");
            this.convertAnalogValuesButton.Text = LocString.KeyToString("@+ConvertAnalogValuesButton");
            this.tabPageCleanTrafficMMPI.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanTrafficMmpi");
            // The MMPI tab reuses the traffic tab's keys for its hours label and checkbox, so both
            // tabs show the same wording.
            this.lbCleanTrafficMmpi.Text = LocString.KeyToString("@+DatabaseToolsFrame.MaxTrafficHours");
            this.chbIsCleanTrafficMmpiByTimeEnabled.Text = LocString.KeyToString("@+DatabaseToolsFrame.CleanTrafficByTimeEnabled");
            this.btnCleanTrafficMmpi.Text = LocString.KeyToString("@+DatabaseToolsFrame.DelTrafficMmpi");
        }

        /// <summary> Конструктор. </summary>
        /// <param name="databasePath"> Путь базы данных. </param>
        /// <param name="databaseServer"> Сервер базы данных. </param>
        public DatabaseToolsFrame(string databasePath, string databaseServer) : this()
        {
            // These values are stored only to be handed to the controller in InfoToControls. The
            // delete buttons read their connection from DBManager.Instance instead.
            this.databasePath = databasePath;
            this.databaseServer = databaseServer;
        }

        /// <see cref="Control.OnCreateControl"/>
        protected override void OnCreateControl()
        {
            // The base call runs first so the handle and child controls exist before their
            // captions are localized.
            base.OnCreateControl();

            // Localization runs here rather than in the constructor, so it happens after
            // construction and after any mode set during it.
            this.InitializeComponentStringsLoc();
        }

        /// <summary> Событие кнопки btnDelTrafficPRO. </summary>
        /// <param name="sender"> Отправитель события. </param>
        /// <param name="e"> Аргументы события. </param>
        private void btnDelTrafficPRO_Click(object sender, EventArgs e)
        {
            // The confirmation caption and text are localized; only OK runs the deletes.
            string sMsgID = LocString.KeyToString("@+DatabaseToolsFrame.DeletingTrafficPro");
            if (MessageBox.Show(LocString.KeyToString("@+DatabaseToolsFrame.MessageTrafficPro"),
                sMsgID, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
            {
                // The executor is pointed at DBManager's current server, path and port before
                // every run, so it does not depend on any earlier configuration.
                this.executor.SetDatabase(DBManager.Instance.ServerName, DBManager.Instance.DataBasePath,
                    DBManager.Instance.FirebirdPort);
                // The log file sits in a subfolder of the machine-wide application data folder;
                // the other delete handlers build the same path.
                string sLogFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Ixrevan-Integral", "ScriptExecutor.log");
                // The two tables are cleared by two separate script runs. If the first run fails,
                // whether the second still runs depends on ExecScript.
                this.executor.ExecScript("delete from INT_TRAFFIC_PRO", sLogFile);
                this.executor.ExecScript("delete from INT_TRAFFIC_PRO_ROUTERS", sLogFile);
            }
        }

        /// <summary> Показать информацию на форме </summary>
        public void InfoToControls()
        {
            // Параметры Контроллера
            this.controller = new DatabaseToolsController(this.ParentForm, this.databasePath, this.databaseServer);

            // The frame is registered as the controller's view before the store proxy exists.
            this.controller.InitializeView(this);

            // The store proxy takes its path and server from the controller, not from this frame's
            // fields directly. It must exist before any SetPlan call, because SetPlan calls
            // storeProxy.SetDataPlan.
            this.storeProxy = new StoreDataProxy(this.controller.DatabasePath, this.controller.DatabaseServer);

            // The controller is initialized only after the proxy is built.
            this.controller.InitializeController();

            // This binds both property grids to their proxies.
            this.InvalidateGrids();
        }

        /// <summary> Получить непосредственного владельца контрола. </summary>
        /// <returns> Владелец контрола. </returns>
        public Control GetHolder()
        {
            // The frame is its own holder, so callers place this control directly.
            return this;
        }

        /// <summary> Обновить список свойств </summary>
        private void InvalidateGrids()
        {
            // Rebinding SelectedObject makes each grid reflect the proxy's current values after
            // SetDataPlan.
            this.pgStore.SelectedObject = this.storeProxy;
            this.pgSchedule.SelectedObject = this.backupProps;

            // The explicit refreshes redraw values even when the same object was already selected.
            this.pgSchedule.Refresh();
            this.pgStore.Refresh();
        }

        /// <summary> Событие изменения значения для всех полей ввода. </summary>
        private void PropertiesHasChanged()
        {
            // Выход из события, если выключен режим редактирования
            if (this.isEditLocked)
                return;

            // Nothing records which field changed; any change only switches the Apply group on.
            this.SetFormChangedView(true);
        }

        /// <summary> Включение и отключение отображения состояния формы при редактировании. </summary>
        /// <param name="hasChanged"> True, если нужно отобразить состояние редактирования. </param>
        private void SetFormChangedView(bool hasChanged)
        {
            // The Apply group is hidden entirely when there are no pending edits. Its buttons are
            // disabled as well, so they cannot be triggered while it is hidden.
            this.groupApply.Visible = hasChanged;
            this.cdmApply.Enabled = hasChanged;
            this.cdmCancel.Enabled = hasChanged;
            // The hint text is cleared to an empty string when the form is not in the edited
            // state.
            this.lblHasChanged.Text = hasChanged ? LocString.KeyToString("@+mustclickapply") : "";
        }

        /// <summary> Установка значений для элементов управления фрейма. </summary>
        /// <param name="newPlan"> Структура с новыми настройками. </param>
        public void SetPlan(BackupPlan newPlan)
        {
            // Если мы не в потоке контрола, то создаем делегат и передаем в поток
            // Чтобы он сам у себя вызвал метод, который надо.
            if (this.InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run SetPlan, so the
                // caller sees the plan applied when the call returns.
                Action<BackupPlan> d = this.SetPlan;
                this.Invoke(d, new object[] { newPlan });
                return;
            }

            // Выключатель флага "IgnoreChanges".
            using (new EditLocker(this))
            {
                // The plan object itself is kept, not a copy; Apply later mutates this same
                // instance and hands it to SaveConfiguration.
                this.plan = newPlan;

                // Both proxies receive the same plan before InvalidateGrids rebinds them.
                this.storeProxy.SetDataPlan(newPlan);
                this.backupProps.SetDataPlan(newPlan);

                this.chkSwithcedOn.Checked = newPlan.NeedBackup;

                // Interpolating a number never yields blank text, so only the "0" check below can
                // select the default branch.
                string sMaxEventsCount = $"{newPlan.MaxEventsCount}";
                string sMaxEventsYears = $"{newPlan.MaxEventsYears}";
                string sMaxTrafficHours = $"{newPlan.MaxTrafficHours}";
                string sMaxTrafficMmpiHours = $"{newPlan.MaxTrafficMmpiHours}";
                string sMaxStatesMonths = $"{newPlan.MaxStatesMonths}";
                string sMaxGraphHistoryMonths = $"{newPlan.MaxGraphHistoryMonths}";

                // События: максимальное кол-во событий
                if (!string.IsNullOrWhiteSpace(sMaxEventsCount) && sMaxEventsCount != "0")
                {
                    // A nonzero count is shown as stored, and its checkbox follows the plan.
                    this.txtMaxEventsCount.Text = sMaxEventsCount;
                    this.chbIsCleanByCountEnabled.Checked = newPlan.IsCleanByCountEnabled;
                }
                else
                {
                    // With a zero count, 3000000 is shown and count-based cleanup is turned off.
                    // Apply would then save 3000000 with the checkbox unchecked unless the user
                    // changes it.
                    this.txtMaxEventsCount.Text = 3000000.ToString();
                    this.chbIsCleanByCountEnabled.Checked = false;
                }

                // События: максимальное количество лет
                if (!string.IsNullOrWhiteSpace(sMaxEventsYears) && sMaxEventsYears != "0")
                {
                    this.txtMaxEventsYears.Text = sMaxEventsYears;
                    this.chbIsCleanByDateEnabled.Checked = newPlan.IsCleanByDateEnabled;
                }
                else
                {
                    // Unlike the count branch, a zero year limit defaults to 1 and turns date
                    // cleanup on. For example, MaxEventsYears = 0 shows "1" with the box checked.
                    this.txtMaxEventsYears.Text = 1.ToString();
                    this.chbIsCleanByDateEnabled.Checked = true;
                }

                // Трафик: история трафика в часах
                if (!string.IsNullOrWhiteSpace(sMaxTrafficHours) && sMaxTrafficHours != "0")
                {
                    this.txtMaxTrafficHours.Text = sMaxTrafficHours;
                    this.chbIsCleanTrafficByTimeEnabled.Checked = newPlan.IsCleanTrafficByTimeEnabled;
                }
                else
                {
                    // A zero traffic limit defaults to 24 hours with time-based cleanup on.
                    this.txtMaxTrafficHours.Text = 24.ToString();
                    this.chbIsCleanTrafficByTimeEnabled.Checked = true;
                }

                // Трафик ММПИ: история трафика в часах
                if (!string.IsNullOrWhiteSpace(sMaxTrafficMmpiHours) && sMaxTrafficMmpiHours != "0")
                {
                    this.txtMaxTrafficMmpiHours.Text = sMaxTrafficMmpiHours;
                    this.chbIsCleanTrafficMmpiByTimeEnabled.Checked = newPlan.IsCleanTrafficMmpiByTimeEnabled;
                }
                else
                {
                    // The MMPI traffic limit uses the same default of 24 hours, enabled.
                    this.txtMaxTrafficMmpiHours.Text = 24.ToString();
                    this.chbIsCleanTrafficMmpiByTimeEnabled.Checked = true;
                }

                // Аналоговые значения: история в месяцах
                if (!string.IsNullOrWhiteSpace(sMaxStatesMonths) && sMaxStatesMonths != "0")
                {
                    this.txtMaxStatesMonths.Text = sMaxStatesMonths;
                    this.chbIsCleanStatesByMonthsEnabled.Checked = newPlan.IsCleanStatesByMonthsEnabled;
                }
                else
                {
                    // A zero states limit defaults to 1 month, enabled.
                    this.txtMaxStatesMonths.Text = 1.ToString();
                    this.chbIsCleanStatesByMonthsEnabled.Checked = true;
                }

                // История качества связи: история в месяцах
                if (!string.IsNullOrWhiteSpace(sMaxGraphHistoryMonths) && sMaxGraphHistoryMonths != "0")
                {
                    this.txtMaxGraphHistoryMonths.Text = sMaxGraphHistoryMonths;
                    this.chbIsCleanGraphHistoryByMonthsEnabled.Checked = newPlan.IsCleanGraphHistoryByMonthsEnabled;
                }
                else
                {
                    // A zero graph-history limit defaults to 1 month, enabled.
                    this.txtMaxGraphHistoryMonths.Text = 1.ToString();
                    this.chbIsCleanGraphHistoryByMonthsEnabled.Checked = true;
                }

                // The grids are rebound after the proxies received the new plan.
                this.InvalidateGrids();

                // Активация и дезактиация элементов управления
                this.BackupEnabler(newPlan.BackupDir);

                // Inside the edit lock, the checkbox and text writes above did not raise the
                // changed view, so this ends SetPlan with Apply hidden.
                this.SetFormChangedView(false);
            }
        }

        /// <summary> Использование элементов управления </summary>
        /// <param name="isEnabled">true: использование состояния элементов управления</param>
        private void ControlsEnabler(bool isEnabled)
        {
            // The controller flag is stored so that BackupEnabler can combine it with the
            // backup-directory flag later.
            this.enableController = isEnabled;
            this.splitDatabase.Enabled = isEnabled;
            // The on/off switch, Restore and Copy need both the connection and a backup directory.
            // The grids and cleanup tabs need only the connection.
            this.chkSwithcedOn.Enabled = this.enableController && this.enableBackupDir;

            this.tabControl1.Enabled = isEnabled;
            // For example, connected with no directory: the grids and tabs are enabled, while
            // Restore and Copy are disabled.
            this.cmdRestore.Enabled = this.enableController && this.enableBackupDir;
            this.btnCopyDbImmediately.Enabled = this.enableController && this.enableBackupDir;
        }

        /// <summary> Использование элементов управления </summary>
        /// <param name="backupDir">true: использование состояния элементов управления</param>
        private void BackupEnabler(string backupDir)
        {
            // Empty or whitespace-only text clears the flag; for example, "  " trims to "" and
            // disables the three backup controls.
            this.enableBackupDir = backupDir?.Trim() != string.Empty;
            // The same three controls as in ControlsEnabler are recomputed, so whichever method
            // runs last decides their state.
            this.chkSwithcedOn.Enabled = this.enableController && this.enableBackupDir;
            this.btnCopyDbImmediately.Enabled = this.enableController && this.enableBackupDir;
            this.cmdRestore.Enabled = this.enableController && this.enableBackupDir;

            // The top panel shows the missing-path message only from here. A later Connected state
            // clears it again until the next SetPlan or Apply.
            this.SetTopPanelMode(this.enableBackupDir ? TopPanelMode.Empty : TopPanelMode.BackupPathNotSpecified);
        }

        /// <summary> Показатель, является ли владелец контрола инициализирующим для них всех. </summary>
        public bool IsInitializer { get; set; }

        /// <summary> Поменялось состояние связи. </summary>
        /// <param name="newState"> Состояние. </param>
        /// <param name="data"> Параметры. </param>
        public void StateUpdated(BackupServerState newState, object data)
        {
            // Если мы не в потоке контрола, то создаем делегат и передаем в поток
            // Чтобы он сам у себя вызвал метод, который надо.
            if (this.InvokeRequired)
            {
                // StateUpdatedDelegate must match this method's signature so it can be rebound and
                // run on the UI thread.
                StateUpdatedDelegate d = this.StateUpdated;
                this.Invoke(d, new object[] { newState, data });
                return;
            }

            // Every state sets the top panel, the status label and the controller flag together. A
            // state outside these four cases changes nothing.
            switch (newState)
            {
                // Only the first Connecting state is shown as an attempt in progress; later ones
                // are shown as unavailable.
                case BackupServerState.Connecting:
                    // Задаем сообщение о подключении к серверу служб резервного копирования. 

                    if (this.isFirstTime)
                    {
                        // This is shown while the first status request is still pending.
                        this.SetTopPanelMode(TopPanelMode.TryToConnectBackupServer);

                        this.lblStatus.Text = LocString.KeyToString("@+Запрос состояния");

                        // For a non-initializer the flag is cleared after the first Connecting
                        // state, so a repeat Connecting shows the unavailable message. An
                        // initializer keeps showing "connecting" each time.
                        if (!this.IsInitializer)
                        {
                            this.isFirstTime = false;
                        }
                    }
                    else
                    {
                        // A repeated connection attempt is treated as a lost connection.
                        this.SetTopPanelMode(TopPanelMode.BackupServerUnavailable);

                        // При каждой попытке подключения к серверу служб резервного копирования статус выводится правильно. 
                        this.lblStatus.Text = LocString.KeyToString("@+Ошибка соединения");
                    }

                    // Controls stay disabled while connecting, whether or not this is the first
                    // attempt.
                    this.ControlsEnabler(false);
                    break;

                // On success the top panel is cleared even if no backup directory is set.
                case BackupServerState.Connected:
                    // Если подключены к серверу служб резервного копирования, очищаем нижнюю панель от сообщений. 

                    this.SetTopPanelMode(TopPanelMode.Empty);

                    // При успешном подключении к серверу служб резервного копирования сообщение об ошибке отсутствует, итог успешный.
                    this.lblStatus.Text = LocString.KeyToString("@+Выполнено");

                    // Enabling the controller also recomputes the backup-dependent buttons from
                    // the last known enableBackupDir.
                    this.ControlsEnabler(true);
                    break;

                case BackupServerState.Disconnected:
                    // Если при обращении к серверу служб резервного копирования возникает ошибка
                    // отсутствия соединения (неправильный или неуказанный порт, отсутствие связи и т.д.), выводится соответствующее сообщение. 
                    this.SetTopPanelMode(TopPanelMode.BackupServerUnavailable);
                    // Disconnected and SwitchedOff share the top-panel message and differ only in
                    // the status text.
                    this.lblStatus.Text = LocString.KeyToString("@+Ошибка соединения");
                    this.ControlsEnabler(false);
                    break;

                case BackupServerState.SwitchedOff:
                    // Если при обращении к серверу служб резервного копирования возникает ошибка
                    // отсутствия соединения (неправильный или неуказанный порт, отсутствие связи и т.д.), выводится соответствующее сообщение. 
                    this.SetTopPanelMode(TopPanelMode.BackupServerUnavailable);

                    // SwitchedOff uses its own status key but the same disabling as Disconnected.
                    this.lblStatus.Text = LocString.KeyToString("@+BaseBSLRelayID783");
                    this.ControlsEnabler(false);
                    break;
            }
        }

        /// <summary> Уничтожение инициализированного экземпляра </summary>
        /// <param name="cancel">true: устанавливается параметру control для события FormClosing</param>
        public void BeforeFinalize(ref bool cancel)
        {
            // The views are unregistered before the connection is closed. The cancel argument is
            // never set, so this never blocks closing.
            this.controller.UninitializeViews();
            this.controller.CloseConnection();
        }

        /// <summary> Получить текущий контрол </summary>
        /// <returns>Текущий контрол</returns>
        public UserControl GetCurrentControl()
        {
            // The frame itself is the control handed to the host.
            return this;
        }

        /// <summary> Получить тип отображения  </summary>
        /// <returns>Тип отображения</returns>
        public ShowType GetShowType()
        {
            // The host receives ShowType.Hide for this element.
            return ShowType.Hide;
        }

        /// <summary> Событие кнопки Применить </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void CdmApply_Click(object sender, EventArgs e)
        {
            // Validate data
            if (this.plan == null)
            {
                // Apply does nothing until SetPlan has supplied a plan.
                return;
            }

            // All six fields are parsed before anything is written. The first parse failure shows
            // an error and returns, leaving the plan unchanged and the Apply group visible.
            long dMaxEventsCount;
            // The event count is parsed as long, while the other limits are parsed as int.
            if (!long.TryParse(this.txtMaxEventsCount.Text, out dMaxEventsCount))
            {
                MessageBox.Show(LocString.KeyToString("@+Количество событий целым числом"), LocString.KeyToString("@+GetProgrammVersionID806"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            int dMaxEventsYears;
            // If a combo box has no selection, its Text is empty, TryParse fails and this message
            // is shown.
            if (!int.TryParse(this.txtMaxEventsYears.Text, out dMaxEventsYears))
            {
                MessageBox.Show(LocString.KeyToString("@+Количество лет целым числом"), LocString.KeyToString("@+GetProgrammVersionID806"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            int dMaxTrafficHours;
            if (!int.TryParse(this.txtMaxTrafficHours.Text, out dMaxTrafficHours))
            {
                MessageBox.Show(LocString.KeyToString("@+Количество часов целым числом"), LocString.KeyToString("@+GetProgrammVersionID806"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            int dMaxTrafficMmpiHours;
            if (!int.TryParse(this.txtMaxTrafficMmpiHours.Text, out dMaxTrafficMmpiHours))
            {
                MessageBox.Show(LocString.KeyToString("@+Количество часов целым числом"), LocString.KeyToString("@+GetProgrammVersionID806"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            int dMaxStatesMonths;
            if (!int.TryParse(this.txtMaxStatesMonths.Text, out dMaxStatesMonths))
            {
                MessageBox.Show(LocString.KeyToString("@+Количество месяцев целым числом"), LocString.KeyToString("@+GetProgrammVersionID806"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            int dMaxGraphHistoryMonths;
            if (!int.TryParse(this.txtMaxGraphHistoryMonths.Text, out dMaxGraphHistoryMonths))
            {
                MessageBox.Show(LocString.KeyToString("@+Количество месяцев целым числом"), LocString.KeyToString("@+GetProgrammVersionID806"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            // Writing starts only after every parse has succeeded, so the plan is never left
            // half-updated by invalid input.
            this.plan.IsCleanByCountEnabled = this.chbIsCleanByCountEnabled.Checked;
            this.plan.IsCleanByDateEnabled = this.chbIsCleanByDateEnabled.Checked;
            this.plan.IsCleanTrafficByTimeEnabled = this.chbIsCleanTrafficByTimeEnabled.Checked;
            this.plan.IsCleanTrafficMmpiByTimeEnabled = this.chbIsCleanTrafficMmpiByTimeEnabled.Checked;
            this.plan.IsCleanStatesByMonthsEnabled = this.chbIsCleanStatesByMonthsEnabled.Checked;
            this.plan.IsCleanGraphHistoryByMonthsEnabled = this.chbIsCleanGraphHistoryByMonthsEnabled.Checked;


            // The backup on/off switch is saved together with the cleanup limits.
            this.plan.NeedBackup = this.chkSwithcedOn.Checked;
            this.plan.MaxEventsCount = dMaxEventsCount;
            this.plan.MaxEventsYears = dMaxEventsYears;
            this.plan.MaxTrafficHours = dMaxTrafficHours;
            this.plan.MaxTrafficMmpiHours = dMaxTrafficMmpiHours;
            this.plan.MaxStatesMonths = dMaxStatesMonths;
            this.plan.MaxGraphHistoryMonths = dMaxGraphHistoryMonths;
            // The shared plan instance is modified in place before saving, so other holders of
            // this object see the new values even if saving fails.
            this.controller.SaveConfiguration(this.plan);

            // BackupDir is re-evaluated after saving, using the plan's directory.
            this.BackupEnabler(this.plan.BackupDir);

            // The changed view is cleared whether or not the controller accepted the save.
            this.SetFormChangedView(false);
        }

        /// <summary> Событие кнопки Отмена </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void CdmCancel_Click(object sender, EventArgs e)
        {
            // Cancel only asks the controller for the configuration; the inputs and the Apply
            // group are reset only when a plan comes back through SetPlan.
            this.controller.GetConfiguration();
        }

        /// <summary> Событие кнопки cmdRestore </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void CmdRestore_Click(object sender, EventArgs e)
        {
            // The current plan is passed as is, including any edits that Apply has already written
            // into it.
            this.controller.RestoreDatabase(this.plan);
        }

        /// <summary> Событие кнопки btnCopyDbImmediately </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void btnCopyDbImmediately_Click(object sender, EventArgs e)
        {
            // The fixed argument is passed straight to the controller.
            this.controller.CreateBackupFileImmediately("integral");
        }

        /// <summary> Событие кнопки btnDeleteStates </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void btnDeleteStates_Click(object sender, EventArgs e)
        {
            // Unlike the other delete handlers, this one uses early returns, and it also stops if
            // the executor is null.
            string msgId = LocString.KeyToString("@+CleanStates.Caption");

            if (MessageBox.Show(
                LocString.KeyToString("@+CleanStates.Question"),
                msgId, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK || this.executor == null)
            {
                return;
            }

            // The connection comes from DBManager.Instance, as in the traffic handler.
            this.executor.SetDatabase(DBManager.Instance.ServerName, DBManager.Instance.DataBasePath,
                DBManager.Instance.FirebirdPort);
            // The three deletes are joined with semicolons into one script, so a single ExecScript
            // call clears all three tables.
            string script = "delete from INT_STATES";

            // Для совместимости с версией до iTrackerID 5435403
            script += "; delete from INT_STATES2; delete from INT_STATES3";

            string sLogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Ixrevan-Integral", "ScriptExecutor.log");
            // The log path is the same shared file as in the other delete handlers.
            this.executor.ExecScript(script, sLogFile);
        }

        /// <summary> Событие кнопки btnDeleteGraphHistory </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void btnDeleteGraphHistory_Click(object sender, EventArgs e)
        {
            // After confirmation, the graph history table is cleared in one statement.
            string sMsgID = LocString.KeyToString("@+CleanGraphHistory.Caption");

            if (MessageBox.Show(LocString.KeyToString("@+CleanGraphHistory.Question"),
                sMsgID, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
            {
                this.executor.SetDatabase(DBManager.Instance.ServerName, DBManager.Instance.DataBasePath,
                    DBManager.Instance.FirebirdPort);
                const string script = "delete from INT_GRAPH_HISTORY";
                // This local variable is named log and hides the static logger inside this block,
                // so here log is the file path and not the ILog.
                string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Ixrevan-Integral", "ScriptExecutor.log");
                // The executor is configured from DBManager just above, as in the other handlers.
                this.executor.ExecScript(script, log);
            }
        }

        /// <summary> Событие кнопки отвечающее за преобразование аналоговых значений </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void convertAnalogValuesButton_Click(object sender, EventArgs e)
        {
            try
            {
                // If the database check fails, the handler returns without a message.
                if (!DataBaseUtils.GetValidBD(35))
                {
                    return;
                }

                // Выводим диалоговое окно подтверждения
                var result = MessageBox.Show(LocString.KeyToString("@+ConvertAnalogValuesWarning"), LocString.KeyToString("@+User_InfoID329"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                // Anything other than OK in the confirmation aborts before data is touched.
                if (result != DialogResult.OK)
                {
                    return;
                }

                // maxDev was set by the constructor and is at least 1 whenever this tab is still
                // present.
                DataBaseUtils.ConvertАnalogValues(this.maxDev);

                // Если аналоговые значения преобразованы, убираем вкладку с формы.
                if (!DataBaseUtils.GetAnalogValueConvert(true))
                {
                    // The setting is re-read after converting, and the tab is removed only if it
                    // now reports that no conversion is needed.
                    this.tabPageConvertАnalogValues.Parent = null;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user gets no message and the tab stays.
                log.Error(ex);
            }
        }

        /// <summary> Событие кнопки Удалить весь трафик ММПИ </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void btnDelTrafficMmpi_Click(object sender, EventArgs e)
        {
            // This handler is bound to btnCleanTrafficMmpi in InitializeComponent, despite the
            // different method name.
            string sMsgID = LocString.KeyToString("@+DatabaseToolsFrame.DeletingTrafficMmpi");

            if (MessageBox.Show(LocString.KeyToString("@+DatabaseToolsFrame.MessageTrafficMmpi"),
                sMsgID, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                this.executor.SetDatabase(DBManager.Instance.ServerName, DBManager.Instance.DataBasePath,
                    DBManager.Instance.FirebirdPort);

                string sLogFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Ixrevan-Integral", "ScriptExecutor.log");

                // Only the MMPI graph history table is cleared; the PRO traffic tables are
                // untouched.
                this.executor.ExecScript("delete from INT_MMPI_GRAPH_HISTORY", sLogFile);
            }
        }

        /// <summary> Освобождение ресурсов. </summary>
        /// <param name="disposing"> True, если нужно освободить управляемые ресурсы. </param>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; child controls are disposed by
            // base.Dispose.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary> Инициализация элементов управления. </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupDatabase = new System.Windows.Forms.GroupBox();
            this.splitDatabase = new System.Windows.Forms.SplitContainer();
            this.pgStore = new System.Windows.Forms.PropertyGrid();
            this.pgSchedule = new System.Windows.Forms.PropertyGrid();
            this.panelTop = new System.Windows.Forms.Panel();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.chkSwithcedOn = new System.Windows.Forms.CheckBox();
            this.lblNoBacupDir = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageCleanEvents = new System.Windows.Forms.TabPage();
            this.txtMaxEventsCount = new System.Windows.Forms.ComboBox();
            this.txtMaxEventsYears = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chbIsCleanByCountEnabled = new System.Windows.Forms.CheckBox();
            this.chbIsCleanByDateEnabled = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPageCleanTraffic = new System.Windows.Forms.TabPage();
            this.lblMaxTrafficHours = new System.Windows.Forms.Label();
            this.txtMaxTrafficHours = new System.Windows.Forms.ComboBox();
            this.chbIsCleanTrafficByTimeEnabled = new System.Windows.Forms.CheckBox();
            this.btnDelTrafficPRO = new System.Windows.Forms.Button();
            this.tabPageCleanTrafficMMPI = new System.Windows.Forms.TabPage();
            this.lbCleanTrafficMmpi = new System.Windows.Forms.Label();
            this.txtMaxTrafficMmpiHours = new System.Windows.Forms.ComboBox();
            this.chbIsCleanTrafficMmpiByTimeEnabled = new System.Windows.Forms.CheckBox();
            this.btnCleanTrafficMmpi = new System.Windows.Forms.Button();
            this.tabPageCleanStates = new System.Windows.Forms.TabPage();
            this.btnDeleteStates = new System.Windows.Forms.Button();
            this.lblMaxStatesMonths = new System.Windows.Forms.Label();
            this.txtMaxStatesMonths = new System.Windows.Forms.ComboBox();
            this.chbIsCleanStatesByMonthsEnabled = new System.Windows.Forms.CheckBox();
            this.tabPageCleanGraphHistory = new System.Windows.Forms.TabPage();
            this.btnDeleteGraphHistory = new System.Windows.Forms.Button();
            this.lblMaxGraphHistoryMonths = new System.Windows.Forms.Label();
            this.txtMaxGraphHistoryMonths = new System.Windows.Forms.ComboBox();
            this.chbIsCleanGraphHistoryByMonthsEnabled = new System.Windows.Forms.CheckBox();
            this.tabPageConvertАnalogValues = new System.Windows.Forms.TabPage();
            this.convertAnalogValuesButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmdRestore = new System.Windows.Forms.Button();
            this.grpBoxCopyDbImmediately = new System.Windows.Forms.GroupBox();
            this.btnCopyDbImmediately = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.groupApply = new System.Windows.Forms.GroupBox();
            this.lblHasChanged = new System.Windows.Forms.Label();
            this.cdmApply = new System.Windows.Forms.Button();
            this.cdmCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupDatabase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitDatabase)).BeginInit();
            this.splitDatabase.Panel1.SuspendLayout();
            this.splitDatabase.Panel2.SuspendLayout();
            this.splitDatabase.SuspendLayout();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageCleanEvents.SuspendLayout();
            this.tabPageCleanTraffic.SuspendLayout();
            this.tabPageCleanTrafficMMPI.SuspendLayout();
            this.tabPageCleanStates.SuspendLayout();
            this.tabPageCleanGraphHistory.SuspendLayout();
            this.tabPageConvertАnalogValues.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.grpBoxCopyDbImmediately.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupApply.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 38.93303F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 5.561862F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 4.540295F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45.85698F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 5F));
            this.tableLayoutPanel1.Controls.Add(this.groupDatabase, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tabControl1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.grpBoxCopyDbImmediately, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.groupBox2, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.groupApply, 3, 3);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 77F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(881, 513);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // groupDatabase
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.groupDatabase, 5);
            this.groupDatabase.Controls.Add(this.splitDatabase);
            this.groupDatabase.Controls.Add(this.panelTop);
            this.groupDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupDatabase.Location = new System.Drawing.Point(3, 3);
            this.groupDatabase.Name = "groupDatabase";
            this.groupDatabase.Padding = new System.Windows.Forms.Padding(6);
            this.groupDatabase.Size = new System.Drawing.Size(875, 330);
            this.groupDatabase.TabIndex = 0;
            this.groupDatabase.TabStop = false;
            this.groupDatabase.Text = "Резервирование базы данных по расписанию";
            // 
            // splitDatabase
            // 
            this.splitDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitDatabase.Location = new System.Drawing.Point(6, 48);
            this.splitDatabase.Name = "splitDatabase";
            this.splitDatabase.Panel1.Controls.Add(this.pgStore);
            this.splitDatabase.Panel2.Controls.Add(this.pgSchedule);
            this.splitDatabase.Size = new System.Drawing.Size(863, 276);
            this.splitDatabase.SplitterDistance = 421;
            this.splitDatabase.TabIndex = 4;
            // 
            // pgStore
            // 
            this.pgStore.CategoryForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.pgStore.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgStore.HelpVisible = false;
            this.pgStore.Location = new System.Drawing.Point(0, 0);
            this.pgStore.Name = "pgStore";
            this.pgStore.Size = new System.Drawing.Size(421, 276);
            this.pgStore.TabIndex = 2;
            this.pgStore.ToolbarVisible = false;
            this.pgStore.UseCompatibleTextRendering = true;
            // 
            // pgSchedule
            // 
            this.pgSchedule.CategoryForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.pgSchedule.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgSchedule.HelpVisible = false;
            this.pgSchedule.Location = new System.Drawing.Point(0, 0);
            this.pgSchedule.Name = "pgSchedule";
            this.pgSchedule.Size = new System.Drawing.Size(438, 276);
            this.pgSchedule.TabIndex = 1;
            this.pgSchedule.ToolbarVisible = false;
            this.pgSchedule.UseCompatibleTextRendering = true;
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.splitContainer2);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(6, 19);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(863, 29);
            this.panelTop.TabIndex = 3;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.chkSwithcedOn);
            this.splitContainer2.Panel2.Controls.Add(this.lblNoBacupDir);
            this.splitContainer2.Size = new System.Drawing.Size(863, 29);
            this.splitContainer2.SplitterDistance = 98;
            this.splitContainer2.TabIndex = 2;
            // 
            // chkSwithcedOn
            // 
            this.chkSwithcedOn.AutoSize = true;
            this.chkSwithcedOn.Location = new System.Drawing.Point(3, 3);
            this.chkSwithcedOn.Name = "chkSwithcedOn";
            this.chkSwithcedOn.Size = new System.Drawing.Size(76, 17);
            this.chkSwithcedOn.TabIndex = 0;
            this.chkSwithcedOn.Text = "Включено";
            this.chkSwithcedOn.UseVisualStyleBackColor = true;
            // 
            // lblNoBacupDir
            // 
            this.lblNoBacupDir.BackColor = System.Drawing.SystemColors.Control;
            this.lblNoBacupDir.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblNoBacupDir.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblNoBacupDir.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNoBacupDir.ForeColor = System.Drawing.Color.Red;
            this.lblNoBacupDir.Location = new System.Drawing.Point(0, 0);
            this.lblNoBacupDir.Multiline = true;
            this.lblNoBacupDir.Name = "lblNoBacupDir";
            this.lblNoBacupDir.ReadOnly = true;
            this.lblNoBacupDir.ShortcutsEnabled = false;
            this.lblNoBacupDir.Size = new System.Drawing.Size(761, 29);
            this.lblNoBacupDir.TabIndex = 1;
            this.lblNoBacupDir.TabStop = false;
            this.lblNoBacupDir.Text = "Не выбрано хранилище резервных копий.";
            this.lblNoBacupDir.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tabControl1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.tabControl1, 5);
            this.tabControl1.Controls.Add(this.tabPageCleanEvents);
            this.tabControl1.Controls.Add(this.tabPageCleanTraffic);
            this.tabControl1.Controls.Add(this.tabPageCleanTrafficMMPI);
            this.tabControl1.Controls.Add(this.tabPageCleanStates);
            this.tabControl1.Controls.Add(this.tabPageCleanGraphHistory);
            this.tabControl1.Controls.Add(this.tabPageConvertАnalogValues);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(3, 389);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(875, 71);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.TabStop = false;
            // 
            // tabPageCleanEvents
            // 
            this.tabPageCleanEvents.Controls.Add(this.txtMaxEventsCount);
            this.tabPageCleanEvents.Controls.Add(this.txtMaxEventsYears);
            this.tabPageCleanEvents.Controls.Add(this.label1);
            this.tabPageCleanEvents.Controls.Add(this.chbIsCleanByCountEnabled);
            this.tabPageCleanEvents.Controls.Add(this.chbIsCleanByDateEnabled);
            this.tabPageCleanEvents.Controls.Add(this.label2);
            this.tabPageCleanEvents.Location = new System.Drawing.Point(4, 22);
            this.tabPageCleanEvents.Name = "tabPageCleanEvents";
            this.tabPageCleanEvents.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCleanEvents.Size = new System.Drawing.Size(867, 45);
            this.tabPageCleanEvents.TabIndex = 0;
            this.tabPageCleanEvents.Text = "Чистка событий";
            this.tabPageCleanEvents.UseVisualStyleBackColor = true;
            // 
            // txtMaxEventsCount
            // 
            this.txtMaxEventsCount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtMaxEventsCount.FormattingEnabled = true;
            this.txtMaxEventsCount.Items.AddRange(new object[] { "1000000", "3000000", "5000000", "10000000", "15000000" });
            this.txtMaxEventsCount.Location = new System.Drawing.Point(237, 21);
            this.txtMaxEventsCount.Name = "txtMaxEventsCount";
            this.txtMaxEventsCount.Size = new System.Drawing.Size(168, 21);
            this.txtMaxEventsCount.TabIndex = 8;
            // 
            // txtMaxEventsYears
            // 
            this.txtMaxEventsYears.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtMaxEventsYears.FormattingEnabled = true;
            this.txtMaxEventsYears.Items.AddRange(new object[] { "1", "2", "5", "10" });
            this.txtMaxEventsYears.Location = new System.Drawing.Point(6, 21);
            this.txtMaxEventsYears.Name = "txtMaxEventsYears";
            this.txtMaxEventsYears.Size = new System.Drawing.Size(82, 21);
            this.txtMaxEventsYears.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(423, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "событий";
            // 
            // chbIsCleanByCountEnabled
            // 
            this.chbIsCleanByCountEnabled.AutoSize = true;
            this.chbIsCleanByCountEnabled.Location = new System.Drawing.Point(237, 3);
            this.chbIsCleanByCountEnabled.Name = "chbIsCleanByCountEnabled";
            this.chbIsCleanByCountEnabled.Size = new System.Drawing.Size(264, 17);
            this.chbIsCleanByCountEnabled.TabIndex = 4;
            this.chbIsCleanByCountEnabled.Text = "Удалять события при превышении количества";
            this.chbIsCleanByCountEnabled.UseVisualStyleBackColor = true;
            // 
            // chbIsCleanByDateEnabled
            // 
            this.chbIsCleanByDateEnabled.AutoSize = true;
            this.chbIsCleanByDateEnabled.Location = new System.Drawing.Point(6, 3);
            this.chbIsCleanByDateEnabled.Name = "chbIsCleanByDateEnabled";
            this.chbIsCleanByDateEnabled.Size = new System.Drawing.Size(178, 17);
            this.chbIsCleanByDateEnabled.TabIndex = 3;
            this.chbIsCleanByDateEnabled.Text = "Удалять события старее, чем";
            this.chbIsCleanByDateEnabled.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(94, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Количество лет";
            // 
            // tabPageCleanTraffic
            // 
            this.tabPageCleanTraffic.Controls.Add(this.lblMaxTrafficHours);
            this.tabPageCleanTraffic.Controls.Add(this.txtMaxTrafficHours);
            this.tabPageCleanTraffic.Controls.Add(this.chbIsCleanTrafficByTimeEnabled);
            this.tabPageCleanTraffic.Controls.Add(this.btnDelTrafficPRO);
            this.tabPageCleanTraffic.Location = new System.Drawing.Point(4, 22);
            this.tabPageCleanTraffic.Name = "tabPageCleanTraffic";
            this.tabPageCleanTraffic.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCleanTraffic.Size = new System.Drawing.Size(867, 45);
            this.tabPageCleanTraffic.TabIndex = 1;
            this.tabPageCleanTraffic.Text = "Чистка трафика ПРО";
            this.tabPageCleanTraffic.UseVisualStyleBackColor = true;
            // 
            // lblMaxTrafficHours
            // 
            this.lblMaxTrafficHours.AutoSize = true;
            this.lblMaxTrafficHours.Location = new System.Drawing.Point(76, 24);
            this.lblMaxTrafficHours.Name = "lblMaxTrafficHours";
            this.lblMaxTrafficHours.Size = new System.Drawing.Size(98, 13);
            this.lblMaxTrafficHours.TabIndex = 3;
            this.lblMaxTrafficHours.Text = "Количество часов";
            // 
            // txtMaxTrafficHours
            // 
            this.txtMaxTrafficHours.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtMaxTrafficHours.FormattingEnabled = true;
            this.txtMaxTrafficHours.Items.AddRange(new object[] { "3", "6", "12", "24", "48" });
            this.txtMaxTrafficHours.Location = new System.Drawing.Point(7, 21);
            this.txtMaxTrafficHours.Name = "txtMaxTrafficHours";
            this.txtMaxTrafficHours.Size = new System.Drawing.Size(63, 21);
            this.txtMaxTrafficHours.TabIndex = 2;
            // 
            // chbIsCleanTrafficByTimeEnabled
            // 
            this.chbIsCleanTrafficByTimeEnabled.AutoSize = true;
            this.chbIsCleanTrafficByTimeEnabled.Checked = true;
            this.chbIsCleanTrafficByTimeEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbIsCleanTrafficByTimeEnabled.Location = new System.Drawing.Point(7, 4);
            this.chbIsCleanTrafficByTimeEnabled.Name = "chbIsCleanTrafficByTimeEnabled";
            this.chbIsCleanTrafficByTimeEnabled.Size = new System.Drawing.Size(172, 17);
            this.chbIsCleanTrafficByTimeEnabled.TabIndex = 1;
            this.chbIsCleanTrafficByTimeEnabled.Text = "Удалять трафик старее, чем";
            this.chbIsCleanTrafficByTimeEnabled.UseVisualStyleBackColor = true;
            // 
            // btnDelTrafficPRO
            // 
            this.btnDelTrafficPRO.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnDelTrafficPRO.Location = new System.Drawing.Point(478, 16);
            this.btnDelTrafficPRO.Name = "btnDelTrafficPRO";
            this.btnDelTrafficPRO.Size = new System.Drawing.Size(154, 23);
            this.btnDelTrafficPRO.TabIndex = 0;
            this.btnDelTrafficPRO.Text = "Удалить весь трафик ПРО";
            this.btnDelTrafficPRO.UseVisualStyleBackColor = true;
            this.btnDelTrafficPRO.Click += new System.EventHandler(this.btnDelTrafficPRO_Click);
            // 
            // tabPageCleanTrafficMMPI
            // 
            this.tabPageCleanTrafficMMPI.Controls.Add(this.lbCleanTrafficMmpi);
            this.tabPageCleanTrafficMMPI.Controls.Add(this.txtMaxTrafficMmpiHours);
            this.tabPageCleanTrafficMMPI.Controls.Add(this.chbIsCleanTrafficMmpiByTimeEnabled);
            this.tabPageCleanTrafficMMPI.Controls.Add(this.btnCleanTrafficMmpi);
            this.tabPageCleanTrafficMMPI.Location = new System.Drawing.Point(4, 22);
            this.tabPageCleanTrafficMMPI.Name = "tabPageCleanTrafficMMPI";
            this.tabPageCleanTrafficMMPI.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCleanTrafficMMPI.Size = new System.Drawing.Size(867, 45);
            this.tabPageCleanTrafficMMPI.TabIndex = 5;
            this.tabPageCleanTrafficMMPI.Text = "Чистка трафика ММПИ";
            this.tabPageCleanTrafficMMPI.UseVisualStyleBackColor = true;
            // 
            // lbCleanTrafficMmpi
            // 
            this.lbCleanTrafficMmpi.AutoSize = true;
            this.lbCleanTrafficMmpi.Location = new System.Drawing.Point(76, 24);
            this.lbCleanTrafficMmpi.Name = "lbCleanTrafficMmpi";
            this.lbCleanTrafficMmpi.Size = new System.Drawing.Size(98, 13);
            this.lbCleanTrafficMmpi.TabIndex = 3;
            this.lbCleanTrafficMmpi.Text = "Количество часов";
            // 
            // txtMaxTrafficMmpiHours
            // 
            this.txtMaxTrafficMmpiHours.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtMaxTrafficMmpiHours.FormattingEnabled = true;
            this.txtMaxTrafficMmpiHours.Items.AddRange(new object[] { "3", "6", "12", "24", "48" });
            this.txtMaxTrafficMmpiHours.Location = new System.Drawing.Point(7, 21);
            this.txtMaxTrafficMmpiHours.Name = "txtMaxTrafficMmpiHours";
            this.txtMaxTrafficMmpiHours.Size = new System.Drawing.Size(63, 21);
            this.txtMaxTrafficMmpiHours.TabIndex = 2;
            // 
            // chbIsCleanTrafficMmpiByTimeEnabled
            // 
            this.chbIsCleanTrafficMmpiByTimeEnabled.AutoSize = true;
            this.chbIsCleanTrafficMmpiByTimeEnabled.Checked = true;
            this.chbIsCleanTrafficMmpiByTimeEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbIsCleanTrafficMmpiByTimeEnabled.Location = new System.Drawing.Point(7, 4);
            this.chbIsCleanTrafficMmpiByTimeEnabled.Name = "chbIsCleanTrafficMmpiByTimeEnabled";
            this.chbIsCleanTrafficMmpiByTimeEnabled.Size = new System.Drawing.Size(209, 17);
            this.chbIsCleanTrafficMmpiByTimeEnabled.TabIndex = 1;
            this.chbIsCleanTrafficMmpiByTimeEnabled.Text = "Удалять трафик ММПИ старее, чем";
            this.chbIsCleanTrafficMmpiByTimeEnabled.UseVisualStyleBackColor = true;
            // 
            // btnCleanTrafficMmpi
            // 
            this.btnCleanTrafficMmpi.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnCleanTrafficMmpi.Location = new System.Drawing.Point(478, 16);
            this.btnCleanTrafficMmpi.Name = "btnCleanTrafficMmpi";
            this.btnCleanTrafficMmpi.Size = new System.Drawing.Size(170, 23);
            this.btnCleanTrafficMmpi.TabIndex = 0;
            this.btnCleanTrafficMmpi.Text = "Удалить весь трафик ММПИ";
            this.btnCleanTrafficMmpi.UseVisualStyleBackColor = true;
            this.btnCleanTrafficMmpi.Click += new System.EventHandler(this.btnDelTrafficMmpi_Click);
            // 
            // tabPageCleanStates
            // 
            this.tabPageCleanStates.Controls.Add(this.btnDeleteStates);
            this.tabPageCleanStates.Controls.Add(this.lblMaxStatesMonths);
            this.tabPageCleanStates.Controls.Add(this.txtMaxStatesMonths);
            this.tabPageCleanStates.Controls.Add(this.chbIsCleanStatesByMonthsEnabled);
            this.tabPageCleanStates.Location = new System.Drawing.Point(4, 22);
            this.tabPageCleanStates.Name = "tabPageCleanStates";
            this.tabPageCleanStates.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCleanStates.Size = new System.Drawing.Size(867, 45);
            this.tabPageCleanStates.TabIndex = 2;
            this.tabPageCleanStates.Text = "Чистка аналоговых значений";
            this.tabPageCleanStates.UseVisualStyleBackColor = true;
            // 
            // btnDeleteStates
            // 
            this.btnDeleteStates.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnDeleteStates.Location = new System.Drawing.Point(420, 16);
            this.btnDeleteStates.Name = "btnDeleteStates";
            this.btnDeleteStates.Size = new System.Drawing.Size(212, 23);
            this.btnDeleteStates.TabIndex = 3;
            this.btnDeleteStates.Text = "Удалить все аналоговые значения";
            this.btnDeleteStates.UseVisualStyleBackColor = true;
            this.btnDeleteStates.Click += new System.EventHandler(this.btnDeleteStates_Click);
            // 
            // lblMaxStatesMonths
            // 
            this.lblMaxStatesMonths.AutoSize = true;
            this.lblMaxStatesMonths.Location = new System.Drawing.Point(78, 24);
            this.lblMaxStatesMonths.Name = "lblMaxStatesMonths";
            this.lblMaxStatesMonths.Size = new System.Drawing.Size(113, 13);
            this.lblMaxStatesMonths.TabIndex = 2;
            this.lblMaxStatesMonths.Text = "Количество месяцев";
            // 
            // txtMaxStatesMonths
            // 
            this.txtMaxStatesMonths.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtMaxStatesMonths.FormattingEnabled = true;
            this.txtMaxStatesMonths.Items.AddRange(new object[] { "1", "3", "6", "12" });
            this.txtMaxStatesMonths.Location = new System.Drawing.Point(4, 21);
            this.txtMaxStatesMonths.Name = "txtMaxStatesMonths";
            this.txtMaxStatesMonths.Size = new System.Drawing.Size(68, 21);
            this.txtMaxStatesMonths.TabIndex = 1;
            // 
            // chbIsCleanStatesByMonthsEnabled
            // 
            this.chbIsCleanStatesByMonthsEnabled.AutoSize = true;
            this.chbIsCleanStatesByMonthsEnabled.Location = new System.Drawing.Point(4, 4);
            this.chbIsCleanStatesByMonthsEnabled.Name = "chbIsCleanStatesByMonthsEnabled";
            this.chbIsCleanStatesByMonthsEnabled.Size = new System.Drawing.Size(246, 17);
            this.chbIsCleanStatesByMonthsEnabled.TabIndex = 0;
            this.chbIsCleanStatesByMonthsEnabled.Text = "Удалять аналоговые значения старее, чем";
            this.chbIsCleanStatesByMonthsEnabled.UseVisualStyleBackColor = true;
            // 
            // tabPageCleanGraphHistory
            // 
            this.tabPageCleanGraphHistory.Controls.Add(this.btnDeleteGraphHistory);
            this.tabPageCleanGraphHistory.Controls.Add(this.lblMaxGraphHistoryMonths);
            this.tabPageCleanGraphHistory.Controls.Add(this.txtMaxGraphHistoryMonths);
            this.tabPageCleanGraphHistory.Controls.Add(this.chbIsCleanGraphHistoryByMonthsEnabled);
            this.tabPageCleanGraphHistory.Location = new System.Drawing.Point(4, 22);
            this.tabPageCleanGraphHistory.Name = "tabPageCleanGraphHistory";
            this.tabPageCleanGraphHistory.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCleanGraphHistory.Size = new System.Drawing.Size(867, 45);
            this.tabPageCleanGraphHistory.TabIndex = 3;
            this.tabPageCleanGraphHistory.Text = "Чистка истории качества связи";
            this.tabPageCleanGraphHistory.UseVisualStyleBackColor = true;
            // 
            // btnDeleteGraphHistory
            // 
            this.btnDeleteGraphHistory.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnDeleteGraphHistory.Location = new System.Drawing.Point(402, 16);
            this.btnDeleteGraphHistory.Name = "btnDeleteGraphHistory";
            this.btnDeleteGraphHistory.Size = new System.Drawing.Size(230, 23);
            this.btnDeleteGraphHistory.TabIndex = 3;
            this.btnDeleteGraphHistory.Text = "Удалить всю историю качества связи графа";
            this.btnDeleteGraphHistory.UseVisualStyleBackColor = true;
            this.btnDeleteGraphHistory.Click += new System.EventHandler(this.btnDeleteGraphHistory_Click);
            // 
            // lblMaxGraphHistoryMonths
            // 
            this.lblMaxGraphHistoryMonths.AutoSize = true;
            this.lblMaxGraphHistoryMonths.Location = new System.Drawing.Point(78, 24);
            this.lblMaxGraphHistoryMonths.Name = "lblMaxGraphHistoryMonths";
            this.lblMaxGraphHistoryMonths.Size = new System.Drawing.Size(113, 13);
            this.lblMaxGraphHistoryMonths.TabIndex = 2;
            this.lblMaxGraphHistoryMonths.Text = "Количество месяцев";
            // 
            // txtMaxGraphHistoryMonths
            // 
            this.txtMaxGraphHistoryMonths.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtMaxGraphHistoryMonths.FormattingEnabled = true;
            this.txtMaxGraphHistoryMonths.Items.AddRange(new object[] { "1", "3", "6", "12" });
            this.txtMaxGraphHistoryMonths.Location = new System.Drawing.Point(4, 21);
            this.txtMaxGraphHistoryMonths.Name = "txtMaxGraphHistoryMonths";
            this.txtMaxGraphHistoryMonths.Size = new System.Drawing.Size(68, 21);
            this.txtMaxGraphHistoryMonths.TabIndex = 1;
            // 
            // chbIsCleanGraphHistoryByMonthsEnabled
            // 
            this.chbIsCleanGraphHistoryByMonthsEnabled.AutoSize = true;
            this.chbIsCleanGraphHistoryByMonthsEnabled.Location = new System.Drawing.Point(4, 4);
            this.chbIsCleanGraphHistoryByMonthsEnabled.Name = "chbIsCleanGraphHistoryByMonthsEnabled";
            this.chbIsCleanGraphHistoryByMonthsEnabled.Size = new System.Drawing.Size(260, 17);
            this.chbIsCleanGraphHistoryByMonthsEnabled.TabIndex = 0;
            this.chbIsCleanGraphHistoryByMonthsEnabled.Text = "Удалять историю качества связи старее, чем";
            this.chbIsCleanGraphHistoryByMonthsEnabled.UseVisualStyleBackColor = true;
            // 
            // tabPageConvertАnalogValues
            // 
            this.tabPageConvertАnalogValues.Controls.Add(this.convertAnalogValuesButton);
            this.tabPageConvertАnalogValues.Location = new System.Drawing.Point(4, 22);
            this.tabPageConvertАnalogValues.Name = "tabPageConvertАnalogValues";
            this.tabPageConvertАnalogValues.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageConvertАnalogValues.Size = new System.Drawing.Size(867, 45);
            this.tabPageConvertАnalogValues.TabIndex = 4;
            this.tabPageConvertАnalogValues.Text = "Преобразование формата аналоговых значений";
            this.tabPageConvertАnalogValues.UseVisualStyleBackColor = true;
            // 
            // convertAnalogValuesButton
            // 
            this.convertAnalogValuesButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.convertAnalogValuesButton.Location = new System.Drawing.Point(15, 11);
            this.convertAnalogValuesButton.Name = "convertAnalogValuesButton";
            this.convertAnalogValuesButton.Size = new System.Drawing.Size(270, 23);
            this.convertAnalogValuesButton.TabIndex = 14;
            this.convertAnalogValuesButton.Text = "Преобразовать формат аналоговых значений";
            this.convertAnalogValuesButton.UseVisualStyleBackColor = true;
            this.convertAnalogValuesButton.Click += new System.EventHandler(this.convertAnalogValuesButton_Click);
            // 
            // groupBox1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.groupBox1, 2);
            this.groupBox1.Controls.Add(this.cmdRestore);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(435, 339);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(443, 44);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Мастер восстановления базы данных";
            // 
            // cmdRestore
            // 
            this.cmdRestore.Location = new System.Drawing.Point(6, 19);
            this.cmdRestore.Name = "cmdRestore";
            this.cmdRestore.Size = new System.Drawing.Size(153, 22);
            this.cmdRestore.TabIndex = 7;
            this.cmdRestore.Text = "Запустить мастер...";
            this.cmdRestore.UseVisualStyleBackColor = true;
            this.cmdRestore.Click += new System.EventHandler(this.CmdRestore_Click);
            // 
            // grpBoxCopyDbImmediately
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.grpBoxCopyDbImmediately, 2);
            this.grpBoxCopyDbImmediately.Controls.Add(this.btnCopyDbImmediately);
            this.grpBoxCopyDbImmediately.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpBoxCopyDbImmediately.Location = new System.Drawing.Point(3, 339);
            this.grpBoxCopyDbImmediately.Name = "grpBoxCopyDbImmediately";
            this.grpBoxCopyDbImmediately.Size = new System.Drawing.Size(386, 44);
            this.grpBoxCopyDbImmediately.TabIndex = 7;
            this.grpBoxCopyDbImmediately.TabStop = false;
            this.grpBoxCopyDbImmediately.Text = "Резервная копия БД немедленно";
            // 
            // btnCopyDbImmediately
            // 
            this.btnCopyDbImmediately.Location = new System.Drawing.Point(6, 19);
            this.btnCopyDbImmediately.Name = "btnCopyDbImmediately";
            this.btnCopyDbImmediately.Size = new System.Drawing.Size(250, 22);
            this.btnCopyDbImmediately.TabIndex = 0;
            this.btnCopyDbImmediately.Text = "Создать резервную копию БД немедленно...";
            this.btnCopyDbImmediately.UseVisualStyleBackColor = true;
            this.btnCopyDbImmediately.Click += new System.EventHandler(this.btnCopyDbImmediately_Click);
            // 
            // groupBox2
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.groupBox2, 2);
            this.groupBox2.Controls.Add(this.lblStatus);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(3, 466);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(386, 44);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Статус службы";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(3, 20);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(100, 13);
            this.lblStatus.TabIndex = 3;
            this.lblStatus.Text = "Запрос состояния";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupApply
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.groupApply, 2);
            this.groupApply.Controls.Add(this.lblHasChanged);
            this.groupApply.Controls.Add(this.cdmApply);
            this.groupApply.Controls.Add(this.cdmCancel);
            this.groupApply.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupApply.ForeColor = System.Drawing.Color.Red;
            this.groupApply.Location = new System.Drawing.Point(435, 466);
            this.groupApply.Name = "groupApply";
            this.groupApply.Size = new System.Drawing.Size(443, 44);
            this.groupApply.TabIndex = 10;
            this.groupApply.TabStop = false;
            this.groupApply.Text = "Применение настроек";
            this.groupApply.Visible = false;
            // 
            // lblHasChanged
            // 
            this.lblHasChanged.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHasChanged.ForeColor = System.Drawing.Color.Tomato;
            this.lblHasChanged.Location = new System.Drawing.Point(6, 20);
            this.lblHasChanged.Name = "lblHasChanged";
            this.lblHasChanged.Size = new System.Drawing.Size(244, 18);
            this.lblHasChanged.TabIndex = 9;
            this.lblHasChanged.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cdmApply
            // 
            this.cdmApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cdmApply.AutoEllipsis = true;
            this.cdmApply.Enabled = false;
            this.cdmApply.ForeColor = System.Drawing.Color.Red;
            this.cdmApply.Location = new System.Drawing.Point(256, 15);
            this.cdmApply.Name = "cdmApply";
            this.cdmApply.Size = new System.Drawing.Size(87, 23);
            this.cdmApply.TabIndex = 6;
            this.cdmApply.Text = "Применить";
            this.cdmApply.UseVisualStyleBackColor = true;
            this.cdmApply.Click += new System.EventHandler(this.CdmApply_Click);
            // 
            // cdmCancel
            // 
            this.cdmCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cdmCancel.Enabled = false;
            this.cdmCancel.ForeColor = System.Drawing.Color.Red;
            this.cdmCancel.Location = new System.Drawing.Point(349, 15);
            this.cdmCancel.Name = "cdmCancel";
            this.cdmCancel.Size = new System.Drawing.Size(88, 23);
            this.cdmCancel.TabIndex = 7;
            this.cdmCancel.Text = "Отмена";
            this.cdmCancel.UseVisualStyleBackColor = true;
            this.cdmCancel.Click += new System.EventHandler(this.CdmCancel_Click);
            // 
            // DatabaseToolsFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(652, 421);
            this.Name = "DatabaseToolsFrame";
            this.Size = new System.Drawing.Size(881, 513);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupDatabase.ResumeLayout(false);
            this.splitDatabase.Panel1.ResumeLayout(false);
            this.splitDatabase.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitDatabase)).EndInit();
            this.splitDatabase.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPageCleanEvents.ResumeLayout(false);
            this.tabPageCleanEvents.PerformLayout();
            this.tabPageCleanTraffic.ResumeLayout(false);
            this.tabPageCleanTraffic.PerformLayout();
            this.tabPageCleanTrafficMMPI.ResumeLayout(false);
            this.tabPageCleanTrafficMMPI.PerformLayout();
            this.tabPageCleanStates.ResumeLayout(false);
            this.tabPageCleanStates.PerformLayout();
            this.tabPageCleanGraphHistory.ResumeLayout(false);
            this.tabPageCleanGraphHistory.PerformLayout();
            this.tabPageConvertАnalogValues.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.grpBoxCopyDbImmediately.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupApply.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
