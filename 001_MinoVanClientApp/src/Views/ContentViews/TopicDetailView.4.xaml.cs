namespace MinoVan.Client.App.Views.ContentViews {
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class TopicDetailView : Xamarin.Forms.ContentView {
	}
}
