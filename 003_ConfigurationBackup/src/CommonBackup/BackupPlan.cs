/*
 * Holds one backup and garbage-collection plan: the main and reserve database locations, storage
 * settings, two weekly schedules with one SchedulePlan per weekday, and hidden cleanup limits and
 * last-run timestamps. Its public properties feed a property grid through the attributes, and the
 * same properties are reflected over to persist the plan as a backup XML element. SaveToXml
 * gathers non-null values into a name-to-text map through GetFieldsValues and writes one child
 * element per entry. The XmlNode constructor reads those children back into a map, and
 * PrepareFields parses each entry by the property's type. CreateDefault builds a fully populated
 * plan for a given server and path.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing.Design;
using ConfigurationBackup.PropertiesAttr;

namespace ConfigurationBackup.CommonBackup
{
    [TypeConverter(typeof(PropertySorter))]
    public class BackupPlan:FilteredItem, IBackup, IBackupDirEditor
    {
        /// <summary>
        /// Exclusive upper bound for GetRandomHour, so each randomized timestamp lands 0 to 6 hours
        /// after the current time.
        /// </summary>
        private const int maxShift = 7;
        /// <summary>
        /// These defaults are used by CreateDefault to fill the hidden cleanup limits and switches;
        /// neither constructor applies them.
        /// </summary>
        public const int DefaultMaxEventsCountInt = 3000000;
        public const int DefaultMaxEventsYearsInt = 1;
        public const int DefaultMaxTrafficHoursInt = 24;
        public const int DefaultMaxTrafficMmpiHoursInt = 24;
        public const int DefaultMaxStatesMonthsInt = 1;
        public const int DefaultMaxGraphHistoryMonthsInt = 1;

        public const bool DefaultIsCleanByCountEnabled = false;
        public const bool DefaultIsCleanByDateEnabled = true;
        public const bool DefaultIsCleanTrafficByTimeEnabled = true;
        public const bool DefaultIsCleanTrafficMmpiByTimeEnabled = true;
        public const bool DefaultIsCleanStatesByMonthsEnabled = true;
        public const bool DefaultIsCleanGraphHistoryByMonthsEnabled = true;


        #region Параметры расписания Сборка мусора
        /// <summary>
        /// Read-only in the grid but still saved: a DateTime is never null, so GetFieldsValues
        /// always writes it and PrepareFields reads it back with DateTime.Parse.
        /// </summary>
        [ReadOnly(true), Category("Расписание резервного копирования"), DisplayName("Последнее копирование")]
        [Description("Последнее резервное копирование.")]
        [PropertyOrder(0)]

        public DateTime LastBackup { get; set; }

        /// <summary>
        /// Saved by enum member name through ToString and restored with Enum.Parse.
        /// </summary>
        [Browsable(false)]
        public BackupResult LastBackupResult { get; set; }

        /// <summary>
        /// The default constructor seeds this with a random offset through InitDefault; the XML
        /// constructor takes it from the saved element instead.
        /// </summary>
        [ReadOnly(true), Category("Расписание сборки мусора"), DisplayName("Последняя операция")]
        [Description("Последняя сборка мусора.")]
        [PropertyOrder(0)]
        public DateTime LastSweep { get; set; }

        [Browsable(false)]
        public BackupResult LastSweepResult { get; set; }

        /// <summary>
        /// The hidden cleanup timestamps are also set by InitDefault, each from its own draw, so
        /// they can differ from one another by up to 6 hours.
        /// </summary>
        [Browsable(false)]
        public DateTime LastEventClean { get; set; }

        [Browsable(false)]
        public DateTime LastTrafficClean { get; set; }

        [Browsable(false)]
        public DateTime LastTrafficMmpiClean { get; set; }

        [Browsable(false)]
        public DateTime LastStatesClean { get; set; }

        [Browsable(false)]
        public DateTime LastGraphHistoryClean { get; set; }
        #endregion Параметры расписания Сборка мусора

        #region Пользователь БД

        /// <summary>
        /// Saved like any other string; a stored value replaces this initializer on load.
        /// </summary>
        [Category("Аутентификация пользователя")]
        [PropertyOrder(10)]
        [DisplayName("Логин пользователя")]
        [Description("Логин пользователя для доступа к базе данных.")]
        public string Username { get; set; } = "SYSDBA";
        [Category("Аутентификация пользователя")]
        [PropertyOrder(20)]
        [DisplayName("Пароль пользователя")]
        [Description("Пароль пользователя для доступа к базе данных.")]
        [PasswordPropertyText(true)]


        public string Password { get; set; } = "masterkey";

        #endregion Пользователь БД

        #region Параметры расписания Сборка мусора

        /// <summary>
        /// Sweep schedules start inactive. Only active ones are saved, so an inactive day is absent
        /// from the XML and reloads as a fresh inactive plan at 02:00.
        /// </summary>
        [Category("Расписание сборки мусора"), DisplayName("Понедельник")]
        [Description("Расписание на понедельник.")]
        [PropertyOrder(10)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan SwMo { get; set; } = new SchedulePlan();

        [Category("Расписание сборки мусора"), DisplayName("Вторник")]
        [Description("Расписание на вторник.")]
        [PropertyOrder(20)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan SwTu { get; set; } = new SchedulePlan();

        [Category("Расписание сборки мусора"), DisplayName("Среда")]
        [Description("Расписание на среду.")]
        [PropertyOrder(30)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan SwWe { get; set; } = new SchedulePlan();

        [Category("Расписание сборки мусора"), DisplayName("Четверг")]
        [Description("Расписание на четверг.")]
        [PropertyOrder(40)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan SwTh { get; set; } = new SchedulePlan();

        [Category("Расписание сборки мусора"), DisplayName("Пятница")]
        [Description("Расписание на пятницу.")]
        [PropertyOrder(50)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan SwFr { get; set; } = new SchedulePlan();

        [Category("Расписание сборки мусора"), DisplayName("Суббота")]
        [Description("Расписание на субботу.")]
        [PropertyOrder(60)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan SwSt { get; set; } = new SchedulePlan();

        [Category("Расписание сборки мусора"), DisplayName("Воскресенье")]
        [Description("Расписание на воскресенье.")]
        [PropertyOrder(70)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan SwSu { get; set; } = new SchedulePlan();
        #endregion Параметры расписания сборки мусора

        #region Параметры расписания Резервное Копирование
        /// <summary>
        /// The backup schedules follow the same save and load rules. CreateDefault activates all
        /// seven of these days but none of the sweep days.
        /// </summary>
        [Category("Расписание резервного копирования"), DisplayName("Понедельник")]
        [Description("Расписание на понедельник.")]
        [PropertyOrder(10)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan Mo { get; set; } = new SchedulePlan();

        [Category("Расписание резервного копирования"), DisplayName("Вторник")]
        [Description("Расписание на вторник.")]
        [PropertyOrder(20)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan Tu { get; set; } = new SchedulePlan();

        [Category("Расписание резервного копирования"), DisplayName("Среда")]
        [Description("Расписание на среду.")]
        [PropertyOrder(30)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]

        public SchedulePlan We { get; set; } = new SchedulePlan();

        [Category("Расписание резервного копирования"), DisplayName("Четверг")]
        [Description("Расписание на четверг.")]
        [PropertyOrder(40)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan Th { get; set; } = new SchedulePlan();

        [Category("Расписание резервного копирования"), DisplayName("Пятница")]
        [Description("Расписание на пятницу.")]
        [PropertyOrder(50)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan Fr { get; set; } = new SchedulePlan();

        [Category("Расписание резервного копирования"), DisplayName("Суббота")]
        [Description("Расписание на субботу.")]
        [PropertyOrder(60)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan St { get; set; } = new SchedulePlan();

        [Category("Расписание резервного копирования"), DisplayName("Воскресенье")]
        [Description("Расписание на воскресенье.")]
        [PropertyOrder(70)]
        [Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan Su { get; set; } = new SchedulePlan();
        #endregion

        /// <summary>
        /// Used for new plans: it sets a cycle of five and randomizes the last-run timestamps.
        /// Object initializers, as in CreateDefault, run after this body and override anything it
        /// set.
        /// </summary>
        public BackupPlan()
        {
            PlanCount = 5;
            InitDefault();
        }

        private static readonly Random randomHour = new Random();

        /// <summary>
        /// One Random for all calls, so calls close together do not share a seed and an hour.
        /// </summary>
        private static int GetRandomHour()
        {
            return randomHour.Next(0, maxShift);
        }

        private void InitDefault()
        {

            // Next(0, 7) returns 0 to 6. For example, a draw of 3 at 10:00 sets LastSweep to
            // 13:00, so these stamps may lie in the future.
            LastSweep = DateTime.Now.AddHours(GetRandomHour());
            LastEventClean = DateTime.Now.AddHours(GetRandomHour());
            LastTrafficClean =DateTime.Now.AddHours(GetRandomHour());
            LastTrafficMmpiClean = DateTime.Now.AddHours(GetRandomHour());
            LastStatesClean = DateTime.Now.AddHours(GetRandomHour());
            LastGraphHistoryClean = DateTime.Now.AddHours(GetRandomHour());
        }

        /// <summary>
        /// Restores a saved plan. It skips InitDefault and the PlanCount of five, so a property
        /// missing from the XML keeps its initializer or type default, for example PlanCount 0 or
        /// DateTime.MinValue.
        /// </summary>
        public BackupPlan(XmlNode node)
        {
            ParseXmlNode(node);
        }
       
       #region Параметры расписания

        [Browsable(false)]
        public string Name { get; set; }

        [Browsable(false)]
        public string HostName { get; set; }


        [Browsable(false)]
        [Category("База данных"), DisplayName("Путь к базе данных(DEBUG)")]
        [PropertyOrder(30)]
        [Description("Полный путь к базе данных (включая имя базы данных) на указанном выше сервере базы данных.")]
        public string DatabasePath { get; set; }


        /// <summary>
        /// Display-only summary of the main database. With server S and path P it shows "S: P".
        /// With a path but no server it shows "Не задан: P". With no path it returns the server
        /// alone, which may be null.
        /// </summary>
        [Category("База данных"), DisplayName("База данных")]
        [PropertyOrder(10)]
        [Description("Полный путь к базе данных (включая имя базы данных) на указанном выше сервере базы данных.")]
        [Editor(typeof(DatabaseServerConverterMain), typeof(UITypeEditor))]
        public string ServerEditor
        {
            get 
            {
                if (string.IsNullOrEmpty(DatabasePath))
                {
                    return DatabaseServer; // Если путь пустой, возвращаем только сервер
                }
                return (string.IsNullOrEmpty(DatabaseServer) ? "Не задан" : DatabaseServer) + ": " + DatabasePath;
            }
            // Discarding the value matters on load too. This summary is public, so it is saved as
            // its own element, and PrepareFields assigns it back here, where it is dropped.
            set { }
        }


        [Browsable(false)]
        [Category("База данных"), DisplayName("Сервер базы данных (DEBUG)")]
        [PropertyOrder(20)]
        [Description("Сервер, на котором установлен сервер Firebird и расположена база данных.")]
        public string DatabaseServer { get; set; }


        #region Резервная база данных

        [Category("Резервная база данных"), DisplayName("Состояние")]
        [PropertyOrder(10)]
        [Description("Если вкл., то после создания резервной копии, произойдет восстановление базы данных на резервном сервере.")]
        [TypeConverter(typeof(BooleanOffOnTypeConverter))]

        public bool ReserveServerSwitcher { get; set; }

        /// <summary>
        /// The same summary for the reserve database, built from ReserveDatabaseServer and
        /// ReserveDatabasePath.
        /// </summary>
        [Category("Резервная база данных"), DisplayName("База данных ")]
        [PropertyOrder(20)]
        [Description("Полный путь к резервной базе данных (включая имя базы данных) на указанном выше резервном сервере базы данных.")]
        [Editor(typeof(DatabaseServerConverterReserve), typeof(UITypeEditor))]
        [DynamicPropertyFilter(nameof(ReserveServerSwitcher), "True")]

        public string ReserveServerEditor
        {
            get 
            {
                if (string.IsNullOrEmpty(ReserveDatabasePath))
                {
                    return ReserveDatabaseServer; // Если путь пустой, возвращаем только сервер
                }
                return (string.IsNullOrEmpty(ReserveDatabaseServer) ? "Не задан" : ReserveDatabaseServer) + ": " + ReserveDatabasePath;
            }
            set { }
        }

        [Browsable(false)]
        [Category("Резервная база данных"), DisplayName("Сервер базы данных (DEBUG)")]
        [PropertyOrder(30)]
        [Description("Сервер, на котором установлен сервер Firebird и расположена база данных.")]
        public string ReserveDatabaseServer { get; set; }

        [Browsable(false)]
        [Category("Резервная база данных"), DisplayName("Путь к базе данных (DEBUG)")]
        [PropertyOrder(40)]
        [Description("Полный путь к базе данных (включая имя базы данных) на указанном выше сервере базы данных.")]
        
        public string ReserveDatabasePath { get; set; }

        #endregion Резервная база данных
        /// <summary>
        /// Shown through BackupTypeConverter with localized labels, but saved and loaded by enum
        /// member name through Enum.Parse, so the XML holds member names rather than labels.
        /// </summary>
        [Category("Хранилище данных"), DisplayName("Тип хранилища")]
        [PropertyOrder(20)]                                                                 
        [Description("Тип хранилища.")]
        [TypeConverter(typeof(BackupTypeConverter))]
        public BackupType PlanType { get; set; }

        [Category("Хранилище данных"), DisplayName("Расположение хранилища")]
        [PropertyOrder(10)]                                                                 
        [Description("Локальный путь к хранилищу резервных копий на стороне сервера резервных копий.")]
        [Editor(typeof(BackupDirConverter), typeof(UITypeEditor))]
        public string BackupDir { get; set; }

        /// <summary>
        /// Size of the cyclic buffer. The default constructor sets 5; the XML constructor leaves 0
        /// unless the element is present.
        /// </summary>
        [Category("Хранилище данных"), DisplayName("Количество элементов в хранилище")]
        [PropertyOrder(30)]                                                                 
        [Description("Количество элементов в циклическом буфере.")]
        [DynamicPropertyFilter(nameof(PlanType), nameof(BackupType.Cycle))]
        public int PlanCount { get; set; }


        [Browsable(false)]
        public bool NeedBackup { get; set; }

        [Browsable(false)]
        public bool IsCleanByDateEnabled { get; set; }

        [Browsable(false)]
        public bool IsCleanByCountEnabled { get; set; }

        /// <summary>
        /// This is the only long property, which is why PrepareFields has a separate long branch.
        /// </summary>
        [Browsable(false)]
        public long MaxEventsCount { get; set; }

        [Browsable(false)]
        public int MaxEventsYears { get; set; }

        [Browsable(false)]
        public bool IsCleanTrafficByTimeEnabled { get; set; }

        [Browsable(false)]
        public int MaxTrafficHours { get; set; }

        [Browsable(false)]
        public bool IsCleanTrafficMmpiByTimeEnabled { get; set; }

        [Browsable(false)]
        public int MaxTrafficMmpiHours { get; set; }

        [Browsable(false)]
        public bool IsCleanStatesByMonthsEnabled { get; set; }

        [Browsable(false)]
        public int MaxStatesMonths { get; set; }
        [Browsable(false)]
        public bool IsCleanGraphHistoryByMonthsEnabled { get; set; }

        [Browsable(false)]
        public int MaxGraphHistoryMonths { get; set; }
        #endregion Параметры расписания

        /// <summary>
        /// Walks the properties declared on BackupPlan itself, skipping inherited FilteredItem
        /// ones, and converts the text for each name found in the map according to the property
        /// type. Map keys with no matching property are ignored. A parse failure throws and leaves
        /// the properties already processed set. Dates are parsed with the current culture, the
        /// same culture GetFieldsValues formats them with, so saving and loading must use the same
        /// culture.
        /// </summary>
        private void PrepareFields(IDictionary<string, string> valueList)
        {
            const BindingFlags myFlags = BindingFlags.Public | BindingFlags.Instance 
                | BindingFlags.DeclaredOnly;

            foreach (var propInfo in typeof(BackupPlan).GetProperties(myFlags))
            {
                // A name missing from the map leaves that property at its current value.
                if (!valueList.ContainsKey(propInfo.Name)) continue;

                // Any schedule text yields an active plan, because SetValue sets Active. For
                // example, "02:30" becomes 2 h 30 min, active.
                if (propInfo.PropertyType == typeof(SchedulePlan))
                {
                    var setObj = new SchedulePlan();
                    setObj.SetValue(valueList[propInfo.Name]);
                    propInfo.SetValue(this, setObj, null);
                }
                else if (propInfo.PropertyType == typeof(DateTime))
                    propInfo.SetValue(this, DateTime.Parse(valueList[propInfo.Name]), null);
                else if (propInfo.PropertyType == typeof(BackupResult))
                    propInfo.SetValue(this, Enum.Parse(typeof(BackupResult), valueList[propInfo.Name]), null);
                else if (propInfo.PropertyType == typeof(BackupType))
                    propInfo.SetValue(this, Enum.Parse(typeof(BackupType), valueList[propInfo.Name]), null);
                else if (propInfo.PropertyType == typeof(long))
                    propInfo.SetValue(this, long.Parse(valueList[propInfo.Name]), null);
                else if (propInfo.PropertyType == typeof(int))
                    propInfo.SetValue(this, int.Parse(valueList[propInfo.Name]), null);
                else if (propInfo.PropertyType == typeof(bool))
                    propInfo.SetValue(this, bool.Parse(valueList[propInfo.Name]), null);
                else
                    propInfo.SetValue(this, valueList[propInfo.Name], null);
            }
        }

        /// <summary>
        /// Reverse of PrepareFields: adds each declared property as text. Inactive schedules and
        /// null values are left out, while value types are always present. The read-only summaries
        /// and Name are included too. Add throws on a key that is already present, so the map must
        /// start empty.
        /// </summary>
        private void GetFieldsValues(IDictionary<string, string> valueList )
        {
            const BindingFlags myFlags = BindingFlags.Public | BindingFlags.Instance
                | BindingFlags.DeclaredOnly;
            foreach (var propInfo in typeof(BackupPlan).GetProperties(myFlags))
            {
                if (propInfo.PropertyType == typeof(SchedulePlan))
                {
                    var data = (SchedulePlan)(propInfo.GetValue(this, null));
                    // Active plans are saved through SchedulePlan.ToString as HH:mm, so seconds
                    // are dropped: 02:30:45 is saved as "02:30".
                    if (data.Active)
                        valueList.Add(propInfo.Name, propInfo.GetValue(this, null).ToString());
                }
                else
                {
                    if (propInfo.GetValue(this, null) != null)
                        valueList.Add(propInfo.Name, propInfo.GetValue(this, null).ToString());
                }
            }
        }

        /// <summary>
        /// Reads the name attribute, then maps each child element's name to its text and passes the
        /// map to PrepareFields. Name is also saved as a child element, so that child, when
        /// present, overwrites the attribute value. Two children with the same name make
        /// ToDictionary throw.
        /// </summary>
        private void ParseXmlNode(XmlNode node)
        {
            // The node must carry a name attribute. Without one, the indexer yields null and
            // reading InnerText throws.
            Name = node.Attributes?["name"].InnerText;

            var valueList = node.ChildNodes.Cast<XmlNode>().ToDictionary(
                childNode => childNode.Name, childNode => childNode.InnerText);
            
            PrepareFields(valueList);
        }

        /// <summary>
        /// Builds a backup element with the plan name as an attribute and one child per saved
        /// value, then appends it to node. The existing children of node are kept, so saving twice
        /// adds two elements.
        /// </summary>
        public void SaveToXml(XmlDocument doc, XmlNode node)
        {
            var root = doc.CreateNode(XmlNodeType.Element,"backup",string.Empty);
            var attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "name", string.Empty);
            attr.Value = Name;
            root.Attributes?.Append(attr);

            var valueList = new Dictionary<string, string>();

            GetFieldsValues(valueList);

            foreach (var itemValue in valueList)
            {
                var newNode = doc.CreateNode(XmlNodeType.Element, itemValue.Key, string.Empty);
                newNode.InnerText = itemValue.Value;
                root.AppendChild(newNode);
            }
            node.AppendChild(root);
        }

        /// <summary>
        /// Returns Name, so a plan without a name returns null here.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Starts from the default constructor, so the last-run stamps are randomized. It then
        /// fills the credentials, the local host name, the cleanup limits from the Default
        /// constants, and the given server and path. All seven backup days are active at the
        /// default 02:00 while the sweep days stay inactive. NeedBackup is set, and the storage is
        /// a cycle of five.
        /// </summary>
        public static BackupPlan CreateDefault(string serverName, string dataBasePath)
        {
            return new BackupPlan
            {
                Name = "integral",
                Username = "SYSDBA",
                Password = "masterkey",
                HostName = System.Net.Dns.GetHostName(),
                IsCleanByCountEnabled = DefaultIsCleanByCountEnabled,
                MaxEventsCount = DefaultMaxEventsCountInt,
                IsCleanByDateEnabled = DefaultIsCleanByDateEnabled,
                MaxEventsYears = DefaultMaxEventsYearsInt,
                IsCleanTrafficByTimeEnabled = DefaultIsCleanTrafficByTimeEnabled,
                MaxTrafficHours = DefaultMaxTrafficHoursInt,
                IsCleanTrafficMmpiByTimeEnabled = DefaultIsCleanTrafficMmpiByTimeEnabled,
                MaxTrafficMmpiHours = DefaultMaxTrafficMmpiHoursInt,
                IsCleanStatesByMonthsEnabled = DefaultIsCleanStatesByMonthsEnabled,
                MaxStatesMonths = DefaultMaxStatesMonthsInt,
                IsCleanGraphHistoryByMonthsEnabled = DefaultIsCleanGraphHistoryByMonthsEnabled,
                MaxGraphHistoryMonths = DefaultMaxGraphHistoryMonthsInt,
                DatabasePath = dataBasePath,
                DatabaseServer = serverName,
                Su = new SchedulePlan { Active = true },
                Mo = new SchedulePlan { Active = true },
                Tu = new SchedulePlan { Active = true },
                We = new SchedulePlan { Active = true },
                Th = new SchedulePlan { Active = true },
                Fr = new SchedulePlan { Active = true },
                St = new SchedulePlan { Active = true },
                NeedBackup = true,

                BackupDir = $@"C:\Ixrevan-Integral\Backups\",

                PlanType = BackupType.Cycle,
                PlanCount = 5
            };
        }
    }
}
