namespace MinoVan.Client.App.Resources.Templates {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : global::Xamarin.Forms.ResourceDictionary {
        
        /// <summary>
        /// Builds the resource dictionary from the compiled XAML, so templates such as
        /// listViewMeetings are available once this constructor returns.
        /// </summary>
        public ListViewTemplates() {
            this.InitializeComponent();
        }
    }
}
