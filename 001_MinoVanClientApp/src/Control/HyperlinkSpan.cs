using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    public class HyperlinkSpan : Span
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(
                nameof(Url), typeof(string), typeof(HyperlinkSpan));

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public HyperlinkSpan()
        {
            TextDecorations = TextDecorations.Underline;
            TextColor = Color.Blue;

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await OpenLinkAsync($"https://{Url}"))
            });
        }

        public async System.Threading.Tasks.Task OpenLinkAsync(string url)
        {
            // System.Uri throws on a malformed address. Nothing opens when no app can handle the
            // URI.
            var uri = new System.Uri(url);
            var supportsUri = await Xamarin.Essentials.Launcher.CanOpenAsync(uri);
            if (supportsUri)
                await Xamarin.Essentials.Launcher.OpenAsync(url);
        }
    }
}
