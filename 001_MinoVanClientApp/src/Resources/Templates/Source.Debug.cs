namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : global::Xamarin.Forms.ResourceDictionary
    {
    }
}
