/*
 * Defines the connection exceptions for a wrong access code, which is a CanNotConnectToServer, and
 * for a connection the user cancelled.
 */
using System;
using DatabaseTools.Components;

namespace DatabaseTools
{
    internal sealed class WrongPasswordException: CanNotConnectToServer
    {
        public WrongPasswordException(): base("Введен неверный код доступа", null)
        {
            
        }
    }

    public class CancelConnectException : ApplicationException { }
}
