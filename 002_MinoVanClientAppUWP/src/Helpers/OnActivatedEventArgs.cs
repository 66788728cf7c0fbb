/*
 * Event arguments that carry the Uri passed to OnActivatedEventHandler. The Uri is set in the
 * constructor and exposed as a public field.
 */
using System;

namespace MinoVan.Client.App.UWP.Helpers
{
    /// <summary>
    /// Handler type of App.ActivatedThroughProtocol.
    /// </summary>
    public delegate void OnActivatedEventHandler(object source, OnActivatedEventArgs e);

    public class OnActivatedEventArgs : EventArgs
    {
        public Uri Uri;
        public OnActivatedEventArgs(Uri uri)
        {
            Uri = uri;
        }
    }
}
