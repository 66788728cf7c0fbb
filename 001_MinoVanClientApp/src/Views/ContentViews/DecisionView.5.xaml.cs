using System;
using MinoVan.Client.App.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class DecisionView : ContentView
    {
        public event EventHandler TappedEvent;
    }
}
