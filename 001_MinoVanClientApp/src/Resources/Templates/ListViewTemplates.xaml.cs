/*
 * Fills this resource dictionary with the row templates used by list views, keyed by name. The
 * constructor first loads the XAML part, then assigns each key a DataTemplate. Most templates wrap
 * a factory that builds a new loader object and asks it for a view, so nothing is created until a
 * list needs a row.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MinoVan.Client.App.Views;
using Autofac;
using MinoVan.Client.App.Services;
using Syncfusion.ListView.XForms;

namespace MinoVan.Client.App.Resources.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : ResourceDictionary
    {
        public ListViewTemplates()
        {
            InitializeComponent();
            // The rows built in code are registered under the keys App.xaml's selectors and the views ask for.
            var parents = new object[] { this };
            // A DataTemplate built from a factory calls it each time a row is created, so every
            // row gets its own loader and view.
            this["PublishedMeetingTemplate"] = new DataTemplate(() => new PublishedMeetingItemTemplate { parentValues = parents }.LoadDataTemplate());
            this["TopicTemplate"] = new DataTemplate(() => new TopicItemTemplate { parentValues = parents }.LoadDataTemplate());
            this["SubTopicTemplate"] = new DataTemplate(() => new SubTopicItemTemplate { parentValues = parents }.LoadDataTemplate());
            this["SubbSubTopicTemplate"] = new DataTemplate(() => new SubSubTopicItemTemplate { parentValues = parents }.LoadDataTemplate());
            // These two methods run once, here, and their returned templates are stored directly.
            this["UserParticipantTemplate"] = CreateNameCellTemplate();
            this["GroupParticipantTemplate"] = CreateGroupParticipantTemplate();
            // This loader also gets the dictionary itself as its root.
            this["SearchResultUndefinedTemplate"] = new DataTemplate(() => new UndefinedCellTemplateLoader { parentValues = parents, root = this }.LoadDataTemplate());
            this["SearchResultMeetingTemplate"] = new DataTemplate(CreateMeetingCell);
            this["SearchResultTopicTemplate"] = new DataTemplate(() => new SearchResultTopicItemTemplate { parentValues = parents }.LoadDataTemplate());
            // These three loaders are built without parent values.
            this["SearchResultAttachmentTemplate"] = new DataTemplate(() => new AttachmentItemTemplate().LoadDataTemplate());
            this["SearchResultTaskTemplate"] = new DataTemplate(() => new SearchResultTaskItemTemplate().LoadDataTemplate());
            this["SearchResultDecisionTemplate"] = new DataTemplate(() => new SearchResultDecisionItemTemplate().LoadDataTemplate());
            // Both keys refer to the same DataTemplate object.
            this["UndefinedMeetingHistoryTemplate"] = this["SearchResultUndefinedTemplate"];
            this["DecisionMeetingHistoryTemplate"] = new DataTemplate(() => new DecisionHistoryItemTemplate().LoadDataTemplate());
            this["SideBarItemLandscapTemplate"] = new DataTemplate(LoadDataTemplateSideBar);
            this["SideBarItemPortratTemplate"] = new DataTemplate(() => new SideBarItemTemplate { parentValues = parents }.LoadDataTemplate());
            this["TaskItemTemplate"] = new DataTemplate(CreateTaskItemCell);
            this["DecisionItemTemplate"] = new DataTemplate(() => new DecisionListItemTemplate { parentValues = parents }.LoadDataTemplate());
        }
    }
}
