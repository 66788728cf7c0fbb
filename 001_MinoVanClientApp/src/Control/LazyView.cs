using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    /// <summary>
    /// Holds a placeholder until LoadViewAsync creates the real view, so pages open without
    /// building every panel up front. The view inherits this element's BindingContext.
    /// </summary>
    public class LazyView<TView> : ContentView, IDisposable where TView : View, new()
    {
        public static readonly BindableProperty AccentColorProperty = BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(LazyView<TView>), Color.Accent);

        public static readonly BindableProperty UseActivityIndicatorProperty = BindableProperty.Create(nameof(UseActivityIndicator), typeof(bool), typeof(LazyView<TView>), false);

        public Color AccentColor
        {
            get => (Color)GetValue(AccentColorProperty);
            set => SetValue(AccentColorProperty, value);
        }

        public bool UseActivityIndicator
        {
            get => (bool)GetValue(UseActivityIndicatorProperty);
            set => SetValue(UseActivityIndicatorProperty, value);
        }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Shows the activity indicator (when asked) for one UI pass, then creates the view.
        /// </summary>
        public async Task LoadViewAsync()
        {
            if (UseActivityIndicator)
            {
                Content = new ActivityIndicator { Color = AccentColor, IsRunning = true };
                await Task.Yield();
            }
            Content = new TView();
            IsLoaded = true;
        }

        /// <summary>
        /// Drops the created view (disposing it when it is disposable); a later LoadViewAsync builds it anew.
        /// </summary>
        public void Dispose()
        {
            (Content as IDisposable)?.Dispose();
            Content = null;
            IsLoaded = false;
        }
    }
}
