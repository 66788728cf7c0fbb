namespace MinoVan.Client.App.Resources.Templates
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Resources\\Templates\\ListViewTemplates.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : global::Xamarin.Forms.ResourceDictionary
    {
    }
}
