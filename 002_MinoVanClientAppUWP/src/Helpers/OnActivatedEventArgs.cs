using System;

namespace MinoVan.Client.App.UWP.Helpers
{
    /// <summary>
    /// Carries the Uri of an activation to event handlers.
    /// </summary>
    public class OnActivatedEventArgs : EventArgs
    {
        public Uri Uri;
        public OnActivatedEventArgs(Uri uri)
        {
            Uri = uri;
        }
    }
}
