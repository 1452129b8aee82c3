using System.ComponentModel;
using System.Drawing.Design;
using ConfigurationBackup;
using ConfigurationBackup.CommonBackup;
using ConfigurationBackup.PropertiesAttr;

namespace DatabaseTools.Components
{
	/// <summary>
	/// Прокси-класс для планировщика резервного копирования.
	/// </summary>
	[TypeConverter(typeof(PropertySorter))]
	class StoreDataProxy : FilteredItem, IBackupDirEditor
	{
		#region	Fields

		private readonly string _databasePath;
		private readonly string _databaseServer;
		/// <summary>
		/// An empty plan keeps the properties readable before SetDataPlan is called.
		/// </summary>
		private BackupPlan _backupPlan = new BackupPlan();

		#endregion Fields

		/// <summary>
		/// Конструктор по расположению базы данных.
		/// </summary>
		/// <param name="databasePath">Путь к БД.</param>
		/// <param name="databaseServer">Расположение БД.</param>
		public StoreDataProxy(string databasePath, string databaseServer)
		{
			_databasePath = databasePath;
			_databaseServer = databaseServer;
		}


		/// <summary>
		/// Задание значений настроек хранилища данных.
		/// </summary>
		/// <param name="plan">Описание хранилища данных.</param>
		public void SetDataPlan(BackupPlan plan)
		{
			// The plan is kept by reference, so every later edit in the grid goes straight into
			// the caller's object. After a null plan every property but DatabasePath throws on
			// access.
			_backupPlan = plan;
		}

		/// <summary>
		/// Путь к базе данных.
		/// </summary>
		[ReadOnly(true)]
		[Category("База данных")]
		[DisplayName("Путь к базе данных")]
		[PropertyOrder(10)]
		[Description("Полный путь к базе данных (включая имя базы данных) на указанном выше сервере базы данных.")]
		public string DatabasePath
		{
			get
			{
				if (_backupPlan != null)
				{
					// Reading this property copies the database location into the current plan, so
					// a plan set via SetDataPlan only receives it once the property grid has read
					// DatabasePath; the plan is changed even though the property is read-only.
					_backupPlan.DatabasePath = this._databasePath;
					_backupPlan.DatabaseServer = this._databaseServer;
				}
				// Shown as "server:path"; for server "srv" and path "C:\db\main.fdb" the text is
				// "srv:C:\db\main.fdb". A null part contributes nothing to the text.
				return _databaseServer + ":" + _databasePath;
			}
		}

		/// <summary>
		/// Тип хранилища.
		/// </summary>
		[Category("Хранилище данных")]
		[DisplayName("Тип хранилища")]
		[Description("Тип хранилища.")]
		[PropertyOrder(20)]
		[TypeConverter(typeof(BackupTypeConverter))]
		public BackupType PlanType
		{
			get { return _backupPlan.PlanType; }
			set { _backupPlan.PlanType = value; }
		}

		/// <summary>
		/// Локальный путь к хранилищу резервных копий на стороне сервера резервных копий.
		/// </summary>
		[Category("Хранилище данных")]
		[DisplayName("Расположение хранилища")]
		[PropertyOrder(10)]
		[Description("Локальный путь к хранилищу резервных копий на стороне сервера резервных копий.")]
		[Editor(typeof (BackupDirConverter), typeof (UITypeEditor))]
		public string BackupDir
		{
			get { return _backupPlan.BackupDir; }
			set { _backupPlan.BackupDir = value; }
		}

		/// <summary>
		/// Имя хоста на котором располагается хранилище резервных копий.
		/// Реализовано для совместимости с интерфейсом <c>IBackupDirEditor</c>.
		/// </summary>
		[Browsable(false)]
		public string HostName
		{
			get { return _backupPlan.HostName; }
			// The setter ignores every value; the host name always comes from the plan.
			set { }
		}

		/// <summary>
		/// Количество элементов в циклическом буфере.
		/// Доступно только для типа хранения "Cycle".
		/// </summary>
		[Category("Хранилище данных")]
		[DisplayName("Количество элементов в хранилище")]
		[Description("Количество элементов в циклическом буфере.")]
		[PropertyOrder(30)]
		[DynamicPropertyFilter("PlanType", "Cycle")]
		public int PlanCount
		{
			// Only shown when PlanType is "Cycle"; no range check is made here.
			get { return _backupPlan.PlanCount; }
			set { _backupPlan.PlanCount = value; }
		}
	}
}
