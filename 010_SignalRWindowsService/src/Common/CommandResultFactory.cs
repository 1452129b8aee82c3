/*
 * Converts a BaseWcfCommandResult into an ApiCommandTokenResult by copying its token, error
 * message and guid and casting its numeric result to CommandResultEnum; null input yields null.
 */
using Telvanor.StreletzIntegral.Api.Types.CommadResults;
using Core.Commands.Params.CallbackParams;

namespace SignalRWindowsService.Common
{
    public static class CommandResultFactory
    {
        public static ApiCommandTokenResult Convert(BaseWcfCommandResult commandResult)
        {
            if(commandResult == null)
                return null;

            // The exact type must match, so an instance of any class derived from
            // BaseWcfCommandResult falls through and returns null.
            if (commandResult.GetType() == typeof(BaseWcfCommandResult))
                return new ApiCommandTokenResult
                {
                    CommandToken = commandResult.CommandToken,
                    Result = (CommandResultEnum)commandResult.Result,
                    ErrorMessage = commandResult.ErrorMessage,
                    CommandGuid = commandResult.CommandGuid
                };

            return null;
        }
    }
}
