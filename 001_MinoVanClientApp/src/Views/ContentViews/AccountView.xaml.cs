/*
 * Code-behind for the account screen. The constructor resolves a view navigation service, builds
 * the XAML layout and hides password controls for logins other than private ones. Two click
 * handlers switch between the change-password and change-language subviews, closing one before
 * opening the other. The rest open external help, privacy, knowledge base and terms pages in the
 * system browser, picking an address from the context's Dutch-language flag.
 */
using MinoVan.Client.App.Resources;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.ViewModels;
using System;
using Xamarin.Forms;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class AccountView : ContentView
    {
        /// <summary>
        /// Resolved once in the constructor and used by both handlers that switch subviews.
        /// </summary>
        private readonly ViewNavigationService _viewNavigationService;
        public AccountView()
        {
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            // InitializeComponent creates AccountHeader and ShowChangePasswrodOption, so the
            // visibility check below has to come after it.
            InitializeComponent();
            // Only accounts signed in with LoginType.Private have a password this app can change, so
            // every other login type hides the header and the change-password entry point.
            if (MinoVanContext.Instance.CheckLoginBy != MinoVan.Models.Shared.Enums.LoginType.Private)
            {
                AccountHeader.IsVisible = false;
                ShowChangePasswrodOption.IsVisible = false;
            }
        }
        /// <summary>
        /// Closes the language subview before opening the password one; ShowChangeLanguageView does
        /// the same in reverse order.
        /// </summary>
        private async void FlipFromFrontAccontToChangePasswordView(object sender, EventArgs e)
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyAccountChangeLanguageView);
            await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyAccountChangePasswordView);
        }
        /// <summary>
        /// When CheckIsDutchLanguage is true the Dutch address opens, otherwise the English one;
        /// the remaining link handlers branch the same way.
        /// </summary>
        private async void OpenGetSupportLink(object sender, EventArgs e)
        {
            if (MinoVanContext.Instance.CheckIsDutchLanguage)
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://www.meetingvendor.example/nl/knowledge/kb-tickets/new");
            }
            else
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://www.meetingvendor.example/en/knowledge/kb-tickets/new");
            }
        }
        /// <summary>
        /// Opens the privacy policy document in the system browser, keyed on the same language
        /// flag.
        /// </summary>
        private async void OpenPrivacyPolicyLink(object sender, EventArgs e)
        {
            if (MinoVanContext.Instance.CheckIsDutchLanguage)
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://cdn.praivacy.eu/privacy/meetingvendor.example/nl/pdf");
            }
            else
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://cdn.praivacy.eu/privacy/meetingvendor.example/en/pdf");
            }
        }
        private async void OpenKnowledgeBaseLink(object sender, EventArgs e)
        {
            if (MinoVanContext.Instance.CheckIsDutchLanguage)
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://www.meetingvendor.example/nl/knowledge");
            }
            else
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://www.meetingvendor.example/en/knowledge");
            }
        }
        /// <summary>
        /// Uses the same language branch as the other link handlers.
        /// </summary>
        private async void OpenTermsOfServiceLink(object sender, EventArgs e)
        {
            if (MinoVanContext.Instance.CheckIsDutchLanguage)
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://www.meetingvendor.example/hubfs/PDF%20contractueel/General%20Terms%20and%20Conditions%20Sept%202020%20EN.pdf");
            }
            else
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://www.meetingvendor.example/hubfs/PDF%20contractueel/General%20Terms%20and%20Conditions%20Sept%202020%20EN.pdf");
            }
        }
        /// <summary>
        /// Mirrors FlipFromFrontAccontToChangePasswordView, closing the password subview before
        /// opening the language one.
        /// </summary>
        private async void ShowChangeLanguageView(object sender, EventArgs e)
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyAccountChangePasswordView);
            await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyAccountChangeLanguageView);
        }
    }
}
