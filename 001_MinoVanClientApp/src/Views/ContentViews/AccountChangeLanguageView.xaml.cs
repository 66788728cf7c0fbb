/*
 * Lets the user pick English or Dutch and apply the choice. Each selection handler toggles the
 * check marks on the view model taken from BindingContext, stores the language code in the shared
 * MinoVanContext, and flags whether it differs from the current culture. Confirming sets the
 * culture from that stored code, selects the meetings sidebar item through the container view
 * model, and closes this view.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.ViewModels;
using Syncfusion.XForms.Border;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountChangeLanguageView : ContentView
    {
        private readonly AccountViewModel _accountViewModel;

        public AccountChangeLanguageView()
        {
            // Resolved before InitializeComponent so the view model exists when SetActiveLanguage
            // runs after the XAML is built.
            _accountViewModel = DependencyService.Resolve<AccountViewModel>();

            InitializeComponent();

            _accountViewModel.SetActiveLanguage();
        }

        void EnglishSelected(System.Object sender, System.EventArgs e)
        {
            // The cast uses `as`, so a BindingContext of another type gives null and the next line
            // throws.
            var accountPageViewModel = BindingContext as AccountViewModel;
            accountPageViewModel.DutchLanguageNameIsCheckVisible = false;
            accountPageViewModel.EnglishLanguageIsCheckVisible = true;
            MinoVanContext.Instance.AppLanguage = "en";
            // The flag is true only when the current culture's two-letter name differs; with a
            // current culture of "nl", picking English sets it true.
            if (Localization.Instance.CurrentCulture.TwoLetterISOLanguageName != "en")
            {
                accountPageViewModel.IsLanguageChanged = true;
            }
            else
            {
                accountPageViewModel.IsLanguageChanged = false;
            }
        }

        void DutchSelected(System.Object sender, System.EventArgs e)
        {
            var accountPageViewModel = BindingContext as AccountViewModel;
            accountPageViewModel.DutchLanguageNameIsCheckVisible = true;
            accountPageViewModel.EnglishLanguageIsCheckVisible = false;
            MinoVanContext.Instance.AppLanguage = "nl";
            if (Localization.Instance.CurrentCulture.TwoLetterISOLanguageName != "nl-NL" && Localization.Instance.CurrentCulture.TwoLetterISOLanguageName != "nl")
            {
                accountPageViewModel.IsLanguageChanged = true;
            }
            else 
            {
                accountPageViewModel.IsLanguageChanged = false;
            }
        }

        void OkChangeLanguageView(System.Object sender, System.EventArgs e)
        {
            var viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            // Any value other than "nl", including one never set by a handler, applies English.
            if (MinoVanContext.Instance.AppLanguage != "nl")
            {
                Localization.Instance.SetCulture("en");
            }
            else 
            {
                Localization.Instance.SetCulture("nl-NL");
            }

            var containerPageViewModel = DependencyService.Resolve<ContainerViewModel>();
            // IsTranslate is set because Title holds a resource key rather than display text.
            containerPageViewModel.SelectionChangedSideBarItemCommand.Execute(new Models.SideBarItem()
            {
                FontFamily = (string)Application.Current.Resources["MINOVANICONS"],
                IconText = "\uE919",
                Title = "TITLES_MEETINGS",
                IsTranslate = true
            });
            // Closing comes last, after the culture and sidebar selection are applied.
            viewNavigationService.CloseView(MinoVanViews.LazyAccountChangeLanguageView);
        }
    }
}
