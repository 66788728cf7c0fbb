using System;

namespace MinoVan.Client.App.Exceptions
{
    /// <summary>
    /// An error whose message is meant for the user and may be shown as is.
    /// </summary>
    public class FriendlyException : Exception
    {
        public FriendlyException(string message) : base(message)
        {
        }
    }
}
