/*
 * Holds one day's schedule: a time of day and whether it is active. A new plan is inactive at
 * 02:00. ToString gives "нет" or HH:mm, and SetValue reads such a time back and activates the
 * plan, which BackupPlan relies on when saving and loading.
 */
using System;
using System.Drawing.Design;
using System.Runtime.Serialization;

namespace ConfigurationBackup.CommonBackup {
    [DataContract]
  public class SchedulePlan {
    #region Protected Fields 

    protected TimeSpan actionTime;
    protected Boolean active;

    #endregion Protected Fields   
    public SchedulePlan(){active = false;
                          actionTime = new TimeSpan(0, 2, 0, 0); }

    #region Public Properties

    [DataMember]
    public TimeSpan ActionTime { 
        get { return actionTime; }
        set { actionTime = value; }
    }

    [DataMember]
    public Boolean Active { 
        get { return active; } 
        set { active=value; } 
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Only hours and minutes are shown, so the days and seconds of actionTime are not part of the
    /// result.
    /// </summary>
    public override string ToString() {
      if(!active) return "нет";
      return string.Format("{0:D2}:{1:D2}", actionTime.Hours, actionTime.Minutes);
    }
    public void GetObjectData(System.Runtime.Serialization.
             SerializationInfo info, System.Runtime.Serialization.
             StreamingContext context) {
      info.AddValue("time", actionTime);
    }
    /// <summary>
    /// TimeSpan.Parse throws on text it cannot read, including "нет", so only the text of an active
    /// plan can be passed here.
    /// </summary>
    public void SetValue(String Val) {
      actionTime = TimeSpan.Parse( Val);
      active = true;
    }
    /// <summary>
    /// Copies both fields into a new instance, so changes to the copy leave this plan unchanged.
    /// </summary>
    public SchedulePlan Clone() {
      SchedulePlan res = new SchedulePlan();
      res.actionTime = actionTime;
      res.active = active;
      return res;
    }

    #endregion Public Methods
  }
}
