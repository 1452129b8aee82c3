using System;

namespace Telvanor.StreletzIntegral.Api.Types.CommadResults
{
    public enum CommandResultEnum
    {
        Success,
        Error
    }

    /// <summary>
    /// Результат команды конфигурирования
    /// </summary>
    public class ApiBaseCommandResult
    {
        public Guid CommandToken { get; set; }
        public CommandResultEnum Result { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Результат команды добавления: Guid созданного объекта
    /// </summary>
    public class ApiAddCommandResult : ApiBaseCommandResult
    {
        public Guid ObjectGuid { get; set; }
    }

    /// <summary>
    /// Результат команды, пришедший позже от сервера, по ее токену
    /// </summary>
    public class ApiCommandTokenResult : ApiBaseCommandResult
    {
        public Guid CommandGuid { get; set; }
    }
}
