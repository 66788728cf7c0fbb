namespace MinoVan.Client.App.Views.ContentViews {
	public partial class TopicDetailView : Xamarin.Forms.ContentView {
	}
}
