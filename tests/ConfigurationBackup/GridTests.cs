/*
 * Tests for the PropertyGrid support of backup plans, driven through TypeDescriptor the way the
 * grid itself reaches them. GridService plays the grid's part during an editor call: it hands the
 * editor the edited object and itself as the editor service, then passes whatever drop-down or
 * dialog the editor opens to a callback that acts as the user. Find searches that control tree for
 * the controls the callback fills in. The tests cover properties that other values show or hide,
 * the sort order, the converters' labels, and the time and database editors.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ConfigurationBackup.CommonBackup;
using ConfigurationBackup.PropertiesAttr;
using Xunit;

namespace Tests.ConfigurationBackup
{
    // 003: the PropertyGrid helpers as the grid reaches them through TypeDescriptor.
    [Collection("DatabaseTools")]
    public class GridTests
    {
        // The grid's side of an editor call: the edited object, and the drop-down or dialog
        // "shown" to a user who acts through the given callback.
        private sealed class GridService : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            /// <summary>
            /// Acts as the user: receives the drop-down control or dialog and returns the result
            /// the user chose.
            /// </summary>
            private readonly Func<Control, DialogResult> user;

            public GridService(object instance, string property, Func<Control, DialogResult> user)
            {
                Instance = instance;
                // The descriptor comes from TypeDescriptor, so it carries whatever filtering,
                // converter and editor the type's attributes set up.
                PropertyDescriptor = TypeDescriptor.GetProperties(instance)[property];
                this.user = user;
            }

            public object Instance { get; }
            public PropertyDescriptor PropertyDescriptor { get; }
            public IContainer Container => null;
            /// <summary>
            /// Editors ask for IWindowsFormsEditorService through GetService, and any other service
            /// comes back null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            public bool OnComponentChanging() => true;
            public void OnComponentChanged() { }
            public void CloseDropDown() { }
            /// <summary>
            /// The callback runs synchronously in place of a shown drop-down, and its result is
            /// discarded.
            /// </summary>
            public void DropDownControl(Control control) => user(control);
            public DialogResult ShowDialog(Form dialog) => user(dialog);

            /// <summary>
            /// Asks the descriptor for its UITypeEditor and runs EditValue with this object as both
            /// the context and the service provider; a property without an editor throws.
            /// </summary>
            public object Edit(object value) => PropertyDescriptor.GetEditor(typeof(System.Drawing.Design.UITypeEditor)) is System.Drawing.Design.UITypeEditor editor
                ? editor.EditValue(this, this, value) : throw new InvalidOperationException("no editor");
        }

        /// <summary>
        /// Depth-first search: a child of type T whose name matches (when a name is given) is
        /// taken; otherwise that child's subtree is searched. The first non-null result wins, and
        /// the method returns null when nothing matches.
        /// </summary>
        private static T Find<T>(Control root, string name = null) where T : Control
        {
            return root.Controls.Cast<Control>()
                .SelectMany(c => c is T && (name == null || c.Name == name) ? new[] { (T)c } : new[] { Find<T>(c, name) })
                .FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// Lists the property names TypeDescriptor reports for the object, after any filtering by
        /// the type's descriptor.
        /// </summary>
        private static string[] Names(object item) => TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();

        [Fact]
        public void FilteredPropertiesFollowTheValuesTheyDependOn()
        {
            // With Cycle and no reserve server, the cycle count is shown and the reserve editor is
            // hidden; switching both values flips both properties.
            var plan = new BackupPlan { PlanType = BackupType.Cycle, ReserveServerSwitcher = false };
            Assert.Contains("PlanCount", Names(plan));
            Assert.DoesNotContain("ReserveServerEditor", Names(plan));

            plan.PlanType = BackupType.Planar;
            plan.ReserveServerSwitcher = true;
            Assert.DoesNotContain("PlanCount", Names(plan));
            Assert.Contains("ReserveServerEditor", Names(plan));
        }

        [Fact]
        public void PropertiesAreSortedByPropertyOrder()
        {
            var plan = new BackupPlan();
            // Only browsable properties are requested, and only the first twelve are compared.
            var names = new PropertySorter().GetProperties(null, plan, new Attribute[] { BrowsableAttribute.Yes })
                .Cast<PropertyDescriptor>().Select(p => p.Name).Take(12);

            // By order, equal orders by name, whatever the category.
            Assert.Equal(new[] { "LastBackup", "LastSweep", "BackupDir", "Mo", "ReserveServerSwitcher", "ServerEditor", "SwMo",
                "Username", "Password", "PlanType", "SwTu", "Tu" }, names);
        }

        [Theory]
        [InlineData("ReserveServerSwitcher", true, "Вкл")]
        [InlineData("ReserveServerSwitcher", false, "Выкл")]
        [InlineData("PlanType", BackupType.Cycle, "Циклическое")]
        [InlineData("PlanType", BackupType.Planar, "Линейное")]
        public void ConvertersShowAndReadTheirLabels(string property, object value, string text)
        {
            // The converter comes from the property descriptor, so any TypeConverter attribute on
            // the property is the one used.
            var converter = TypeDescriptor.GetProperties(new BackupPlan())[property].Converter;

            Assert.Equal(text, converter.ConvertToString(value));
            // Converting the label back must give the original value, so each label maps to
            // exactly one value.
            Assert.Equal(value, converter.ConvertFromString(text));
        }

        [Fact]
        public void TimeEditorReturnsNewScheduleFromDropDown()
        {
            var plan = new BackupPlan();
            var grid = new GridService(plan, "SwTu", dropDown =>
            {
                // The callback ticks the drop-down's check box to activate the entry and sets the
                // picker to 06:45 today.
                Find<CheckBox>(dropDown).Checked = true;
                Find<DateTimePicker>(dropDown).Value = DateTime.Today.AddHours(6).AddMinutes(45);
                return DialogResult.None;
            });

            var edited = (SchedulePlan)grid.Edit(plan.SwTu);

            // The editor returns a new SchedulePlan and leaves the plan's own entry unchanged.
            Assert.NotSame(plan.SwTu, edited);
            Assert.Equal("06:45", edited.ToString());
            Assert.Equal("нет", plan.SwTu.ToString());
        }

        [Theory]
        [InlineData("ServerEditor", DialogResult.OK, "db-host: /data/new.fdb")]
        [InlineData("ServerEditor", DialogResult.Cancel, "old-host: /data/old.fdb")]
        [InlineData("ReserveServerEditor", DialogResult.OK, "db-host: /data/new.fdb")]
        public void DatabaseEditorWritesServerAndPathOnPlan(string property, DialogResult answer, string text)
        {
            var plan = new BackupPlan
            {
                DatabaseServer = "old-host", DatabasePath = "/data/old.fdb",
                ReserveServerSwitcher = true, ReserveDatabaseServer = "old-host", ReserveDatabasePath = "/data/old.fdb"
            };
            var grid = new GridService(plan, property, dialog =>
            {
                // The dialog is filled in the same way for every case; only the returned answer
                // differs.
                Find<RadioButton>(dialog, "rbOther").Checked = true;
                Find<TextBox>(dialog, "txtServerName").Text = "db-host";
                Find<TextBox>(dialog, "txtBackupsPath").Text = "/data/new.fdb";
                return answer;
            });

            // The edit returns "server: path" text and also writes the server and path onto the
            // plan, so reading the property back gives the same text; with Cancel, both keep their
            // old values.
            Assert.Equal(text, grid.Edit(grid.PropertyDescriptor.GetValue(plan)));
            Assert.Equal(text, grid.PropertyDescriptor.GetValue(plan));
        }
    }
}
