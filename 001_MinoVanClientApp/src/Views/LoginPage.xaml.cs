/*
 * Code-behind for the login page: it resolves the view model from the dependency service, binds
 * it, and switches between login, registration and forgot-password grids by toggling their
 * visibility. The environment picker sends its choice through the view model, resyncs from the
 * context, and then rebuilds the context variables. Appearing pushes connectivity and offline
 * status into the view model, and disappearing unsubscribes its messages.
 */
using MinoVan.Client.App.ViewModels;

using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinoVan.Client.App.Views
{
    /// <summary>
    /// Login entry-point of the aplication
    /// </summary>
    public partial class LoginPage : ContentPage
    {
        private LoginPageViewModel _viewModel;

        public LoginPage()
        {
            // BindingContext is set before InitializeComponent, so the elements the XAML creates
            // pick up the view model as they are built.
            this._viewModel = DependencyService.Resolve<LoginPageViewModel>();
            BindingContext = _viewModel;
            this.InitializeComponent();

            // The picker starts on the environment held by the context rather than on its first
            // item.
            EnviromentList.SelectedItem = MinoVanContext.Instance.GetCorrectEnvironment();
        }

        /// <summary>
        /// Card flip: the first element turns edge-on (-90), the two swap visibility while edge-on,
        /// and the second turns in from 90 to 0, each leg taking 300 ms.
        /// </summary>
        private async Task Flip(VisualElement from, VisualElement to)
        {
            await from.RotateYTo(-90, 300, Easing.SpringIn);
            to.RotationY = 90;
            to.IsVisible = true;
            from.IsVisible = false;
            await to.RotateYTo(0, 300, Easing.SpringOut);
        }

        private void OpenRegisterPageClicked(object sender, EventArgs e)
        {
            var s = sender as Syncfusion.XForms.Buttons.SfButton;
            // These lookups depend on the XAML nesting: the front form is found from the button's
            // parent and the back form from its grandparent.
            var r1 = s.Parent.FindByName<Grid>("FrontLoginForm");
            var r2 = s.Parent.Parent.FindByName<Grid>("BackLoginForm");

            r1.IsVisible = false;
            r2.IsVisible = true;
        }

        private void CloseRegsiterFrom(object sender, EventArgs e)
        {
            var s = sender as Label;
            var r1 = s.Parent.FindByName<Grid>("BackLoginForm");
            var r2 = s.Parent.Parent.FindByName<Grid>("FrontLoginForm");

            r1.IsVisible = false;
            r2.IsVisible = true;

            // Closing registration also restores the private-account login, so the page never
            // reopens on the forgot-password view.
            LoginPrivateAccountView.IsVisible = true;
            FogetPasswordView.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, so returning to the page shows the current
            // connectivity.
            this._viewModel.HaveInternet = MinoVanContext.Instance.CheckConnection;
            this._viewModel.IsOfflineMode = MinoVanContext.Instance.OfflineModeStatus;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            this._viewModel.UnSubscribeMessagCenter();
        }

        private void Select_EnvironmentIndexChanged(object sender, EventArgs e)
        {
            //get the value based on the selected index
            var picker = (Picker)sender;
            // The selected index maps straight into EnvironmentOptins, so the picker items must be
            // in the same order.
            var enviroment = _viewModel.EnvironmentOptins[picker.SelectedIndex];
            _viewModel.SetCorrectEnvironment(enviroment);

            //restore the saved value
            this.EnviromentList.SelectedItem = MinoVanContext.Instance.GetCorrectEnvironment();

            MinoVanContext.Instance.SetContextVariables();
        }

        private void ShowForgotPasswordView(object sender, EventArgs e)
        {
            var s = sender as Syncfusion.XForms.Buttons.SfButton;
            // These lookups go one level deeper than the register toggles because the views sit
            // inside the login form.
            var r1 = s.Parent.Parent.FindByName<Grid>("LoginPrivateAccountView");
            var r2 = s.Parent.Parent.Parent.FindByName<Grid>("FogetPasswordView");

            r1.IsVisible = false;
            r2.IsVisible = true;
        }

        private void BackToLoginByPrivatAccountView(object sender, EventArgs e)
        {
            var s = sender as Syncfusion.XForms.Buttons.SfButton;
            var r1 = s.Parent.Parent.FindByName<Grid>("FogetPasswordView");
            var r2 = s.Parent.Parent.Parent.FindByName<Grid>("LoginPrivateAccountView");

            r1.IsVisible = false;
            r2.IsVisible = true;
        }

        private async void OpenGetSupportLink(object sender, EventArgs e)
        {
            // The support page opens in Dutch or English based on the context language flag.
            if (MinoVanContext.Instance.CheckIsDutchLanguage)
            {
                await Browser.OpenAsync("https://www.meetingsupport.example/nl/knowledge/kb-tickets/new", BrowserLaunchMode.SystemPreferred);
            }
            else
            {
                await Browser.OpenAsync("https://www.meetingsupport.example/en/knowledge/kb-tickets/new", BrowserLaunchMode.SystemPreferred);
            }
        }
    }
}
