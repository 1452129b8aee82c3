/*
 * Carries user and group configuration between clients and ConfiguratorHubProxy, which converts
 * these objects through Utilities. UserGroupInfo lists, as guids, the partitions and relay groups
 * a group may use, with flags for the actions allowed on them and two card-action settings.
 * UserInfo holds one user's login data and the guids of the access areas and devices allowed to
 * that user. ExportedKeyInfo names a configuration type, which GetConfigurationTypes fills from
 * the device factory keys.
 */
using System;
using System.Collections.Generic;

namespace Telvanor.StreletzIntegral.Api.Types
{
    /// <summary>
    /// Действие по карте пользователя (значение байта настроек группы)
    /// </summary>
    public enum CardActionsEnum : byte
    {
    }

    /// <summary>
    /// Группа пользователей и ее права
    /// </summary>
    public class UserGroupInfo : IObjectToken
    {
        public Guid ObjectGuid { get; set; }
        public string Description { get; set; }
        public int Number { get; set; }
        /// <summary>
        /// Only guids are listed; the PartitionsAllow flags below are single values, so they apply
        /// to the whole list alike rather than per partition.
        /// </summary>
        public List<Guid> AllowPartitions { get; set; }
        public bool PartitionsAllowGuardOn { get; set; }
        public bool PartitionsAllowGuardOff { get; set; }
        public bool PartitionsAllowResetAlarm { get; set; }
        public bool PartitionsAllowRearming { get; set; }
        public bool PartitionsAllowForcedGuardOff { get; set; }
        /// <summary>
        /// Same scheme as partitions: one list of guids and two flags shared by every relay group
        /// in it.
        /// </summary>
        public List<Guid> AllowRelayGroups { get; set; }
        public bool RelayGroupsAllowEnable { get; set; }
        public bool RelayGroupsAllowActivate { get; set; }
        /// <summary>Первая буква имени - кириллическая "С"</summary>
        public bool СonfigEnable { get; set; }
        public bool ConfigIdentific { get; set; }
        public bool ServiceEnable { get; set; }
        public CardActionsEnum DoubleAction { get; set; }
        public CardActionsEnum SimpleAction { get; set; }
    }

    /// <summary>
    /// Пользователь
    /// </summary>
    public class UserInfo : IObjectToken
    {
        public Guid ObjectGuid { get; set; }
        public string Description { get; set; }
        public int Number { get; set; }
        public string Login { get; set; }
        public int PasswordType { get; set; }
        public string Password { get; set; }
        public string WebPassword { get; set; }
        public List<Guid> AccessAreasList { get; set; }
        public List<Guid> AllowDevices { get; set; }
    }

    /// <summary>
    /// Тип объекта конфигурации, который можно создать через API
    /// </summary>
    public class ExportedKeyInfo
    {
        /// <summary>
        /// GetConfigurationTypes puts the same factory key into both Key and Name, so Name carries
        /// no separate display text.
        /// </summary>
        public string Key { get; set; }
        public string Name { get; set; }
    }
}
