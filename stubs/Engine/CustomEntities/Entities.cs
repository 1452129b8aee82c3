// Stand-in for the engine platform's custom entities (CustomEntities.Managment): users, user groups and areas.
using System;
using System.Collections.Generic;
using Core;
using Core.Gis;
using Core.IndicatedItems;
using Core.Managment;
using Core.tree;

namespace CustomEntities.Managment
{
    /// <summary>
    /// Пользователь системы.
    /// </summary>
    public class HWUser : CustomInfo, IWebHwUserInfo
    {
        public int UserNumber { get; set; }

        public string Login { get; set; }

        public int PasswordType { get; set; }

        public string Password { get; set; }

        public string WebPassword { get; set; }

        public ICollection<IndicatedItem> AllowDevices { get; } = new List<IndicatedItem>();

        public ICollection<Guid> AccessAreasList { get; } = new List<Guid>();
    }

    /// <summary>
    /// Группа пользователей и ее права.
    /// </summary>
    public class HWUserGroup : CustomInfo
    {
        public NotifyList<IndicatedItem> AllowPartitions { get; set; } = new NotifyList<IndicatedItem>();

        public NotifyList<IndicatedItem> AllowRelayGroups { get; set; } = new NotifyList<IndicatedItem>();

        public bool GroupGuardOn { get; set; }

        public bool GroupGuardOff { get; set; }

        public bool GroupResetAlarm { get; set; }

        public bool GroupGuardReOn { get; set; }

        public bool ForsedOffGuard { get; set; }

        public bool RelayGroupOff { get; set; }

        public bool RelayGroupStop { get; set; }

        public bool ConfigEnable { get; set; }

        public bool ConfigIdentific { get; set; }

        public bool ServiceEnable { get; set; }

        public byte DoubleAction { get; set; }

        public byte SimpleAction { get; set; }
    }

    /// <summary>
    /// Зона доступа на карте.
    /// </summary>
    public class AccessArea : CustomInfo
    {
        public List<GeoPoint> Vertices { get; } = new List<GeoPoint>();
    }

    /// <summary>
    /// Область на карте.
    /// </summary>
    public class GeoArea : CustomInfo
    {
        public List<GeoPoint> Vertices { get; } = new List<GeoPoint>();
    }
}
