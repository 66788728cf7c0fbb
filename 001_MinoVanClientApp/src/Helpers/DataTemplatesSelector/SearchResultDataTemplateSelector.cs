/*
 * Selects the row template for one search result by the kind of entity it points to. Meetings,
 * topics, attachments, tasks and decisions each get their own template from XAML.
 */
using MinoVan.Client.App.Models.Filters;
using MinoVan.Models.Shared.Enums;
using Xamarin.Forms;

namespace MinoVan.Client.App.Helpers.DataTemplatesSelector
{
    /// <summary>
    /// Picks the search result row by the result's EntityType.
    /// </summary>
    public class SearchResultDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Fallback for items whose entity type has no case below.
        /// </summary>
        public DataTemplate Undefined { get; set; }
        public DataTemplate Meeting { get; set; }
        public DataTemplate Topic { get; set; }
        public DataTemplate Attachment { get; set; }
        public DataTemplate Task { get; set; }
        public DataTemplate Decision { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item, or one that is not a SearchResult, gives a null switch value and lands
            // in default. Any EntityType without a case here also gets the Undefined template.
            switch ((item as SearchResult)?.EntityType)
            {
                case EntityType.Meeting:
                    return Meeting;
                case EntityType.Topic:
                    return Topic;
                case EntityType.Attachment:
                    return Attachment;
                case EntityType.Task:
                    return Task;
                case EntityType.Decision:
                    return Decision;
                default:
                    return Undefined;
            }
        }
    }
}
