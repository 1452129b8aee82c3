/*
 * Exposes a BackupPlan to a property grid as one read-only last-backup time and seven day
 * schedules. Every property reads from and writes to whatever plan the proxy currently holds, so
 * an edit in the grid changes that plan object directly rather than a separate copy kept here.
 * SetDataPlan swaps the plan underneath; until it is called, the properties act on a fresh default
 * BackupPlan. The attributes supply category, caption, description, PropertyOrder rank and, for
 * the days, the MyTimeConverter editor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Communication.Common.Helpers;
using ConfigurationBackup;
using ConfigurationBackup.PropertiesAttr;
using ConfigurationBackup.CommonBackup;

namespace DatabaseTools.Components
{
    /// <summary>
    /// PropertySorter is applied as the type converter so the grid can use the PropertyOrder ranks
    /// below: 0 for the last backup, then 10 to 70 for the days.
    /// </summary>
    [TypeConverter(typeof(ConfigurationBackup.PropertiesAttr.PropertySorter))]
    internal class BackupPropsProxy : ConfigurationBackup.PropertiesAttr.FilteredItem
	{
        /// <summary>
        /// Starts as a new plan so the getters have an object to read before SetDataPlan is called.
        /// </summary>
        private BackupPlan _backupPlan = new BackupPlan();

        /// <summary>
        /// Later reads and writes through the properties go to the given plan.
        /// </summary>
        public void SetDataPlan(BackupPlan plan)
        {
            _backupPlan = plan;
        }

        /// <summary>
        /// Marked read-only and given no setter, so the grid shows the time without letting it be
        /// edited.
        /// </summary>
        [ReadOnly(true),  
		 Category("Расписание резервного копирования"), 
		 DisplayName("Последнее копирование"),
		 Description("Последнее резервное копирование."),
		 PropertyOrder(0)]
        public DateTime LastBackup
        {
			get { return _backupPlan.LastBackup; }
		}

        /// <summary>
        /// Each day property below passes its get and set straight to the plan member of the same
        /// name, so a value edited with MyTimeConverter is stored on the plan at once.
        /// </summary>
        [Category("Расписание резервного копирования"),
		 DisplayName("Понедельник"),
		 Description("Расписание на понедельник."),
		 PropertyOrder(10), Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan Mo
        {
			get { return _backupPlan.Mo;}
            set { _backupPlan.Mo = value;}
		}

        [Category("Расписание резервного копирования"),
		 DisplayName("Вторник"),
		 Description("Расписание на вторник."),
		 PropertyOrder(20), Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan Tu
        {
			get { return _backupPlan.Tu; }
			set { _backupPlan.Tu = value; }
		}

        [Category("Расписание резервного копирования"),
		 DisplayName("Среда"),
		 Description("Расписание на среду."),
		 PropertyOrder(30), Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan We
        {
			get { return _backupPlan.We; }
            set { _backupPlan.We = value; }
		}

        [Category("Расписание резервного копирования"),
		 DisplayName("Четверг"),
		 Description("Расписание на четверг."),
		 PropertyOrder(40), Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan Th
        {
            get { return _backupPlan.Th; }
            set { _backupPlan.Th = value; }
		}

        [Category("Расписание резервного копирования"), 
		 DisplayName("Пятница"),
		 Description("Расписание на пятницу."),
		 PropertyOrder(50), Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan Fr
        {
			get { return _backupPlan.Fr; }
			set { _backupPlan.Fr = value; }
		}

        [Category("Расписание резервного копирования"),
		 DisplayName("Суббота"),
		 Description("Расписание на субботу."),
		 PropertyOrder(60), Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan St
        {
			get { return _backupPlan.St; }
			set { _backupPlan.St = value; }
		}

        [Category("Расписание резервного копирования"),
		 DisplayName("Воскресенье"),
		 Description("Расписание на воскресенье."),
		 PropertyOrder(70), Editor(typeof(MyTimeConverter), typeof(UITypeEditor))]
        public SchedulePlan Su
        {
			get { return _backupPlan.Su; }
			set { _backupPlan.Su = value; }
		}
	}
}
