namespace Telvanor.StreletzIntegral.Api.Constants
{
    public static class CommandConstants
    {
        /// <summary>
        /// Команда добавления или переноса прав юридического лица (пользователя в группу)
        /// </summary>
        public const string AddOrMoveJuridicalPermissionsCommand = "AddOrMoveJuridicalPermissionsCommand";
    }
}
