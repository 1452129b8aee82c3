using System;

namespace BaseAdapter.Exceptions
{
    /// <summary>
    /// The adapter's domain could not be brought to the device's domain.
    /// </summary>
    public class UpdateDomainException : Exception
    {
    }
}
