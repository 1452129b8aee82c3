/*
 * Defines a parameterless exception type carrying no message or data.
 */
using System;

namespace DatabaseTools.Components
{
    internal sealed class CreationFailure : Exception
    {
        public CreationFailure() { }
    }
}
