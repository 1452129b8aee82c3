/*
 * Edits a SchedulePlan in the property grid with a drop-down panel that holds an "active" check
 * box and an hours-and-minutes picker. When the drop-down closes, a clone of the plan with the
 * chosen values is returned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ConfigurationBackup.CommonBackup
{
    /// <summary>
    /// Grid editor of a day's SchedulePlan: an "active" flag and a time in a drop-down. Returns a
    /// new plan, so the grid sees the change; the grid text is SchedulePlan.ToString().
    /// </summary>
    public sealed class MyTimeConverter : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Only a SchedulePlan with an editor service is edited; anything else goes to the base
            // editor.
            var plan = value as SchedulePlan;
            var edSvc = (IWindowsFormsEditorService)provider?.GetService(typeof(IWindowsFormsEditorService));
            if (plan == null || edSvc == null)
            {
                return base.EditValue(context, provider, value);
            }

            using (var panel = new Panel { Size = new Size(160, 50) })
            {
                var chbActive = new CheckBox { Text = "Активно", Checked = plan.Active, Location = new Point(4, 2), AutoSize = true };
                // The picker shows today's date plus the plan's hours and minutes, so a time of
                // 07:30:45 appears as 07:30.
                var dtpTime = new DateTimePicker
                {
                    Format = DateTimePickerFormat.Custom,
                    CustomFormat = "HH:mm",
                    ShowUpDown = true,
                    Location = new Point(4, 24),
                    Width = 80,
                    Value = DateTime.Today.Add(new TimeSpan(plan.ActionTime.Hours, plan.ActionTime.Minutes, 0))
                };
                panel.Controls.Add(chbActive);
                panel.Controls.Add(dtpTime);

                // Blocks until the drop-down closes, then the controls are read.
                edSvc.DropDownControl(panel);

                // A clone is returned even when nothing was changed, so the grid always gets a new
                // object.
                var result = plan.Clone();
                result.Active = chbActive.Checked;
                // The seconds are always reset to zero, so 07:30:45 is stored as 07:30:00.
                result.ActionTime = new TimeSpan(dtpTime.Value.Hour, dtpTime.Value.Minute, 0);
                return result;
            }
        }
    }
}
