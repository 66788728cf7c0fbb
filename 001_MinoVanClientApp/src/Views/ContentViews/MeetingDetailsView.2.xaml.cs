using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingDetailsView : ContentView
    {
		public MeetingDetailsView ()
		{
			// Builds the XAML content; the fileName label stays null until this runs.
			InitializeComponent ();
		}
	}
}
