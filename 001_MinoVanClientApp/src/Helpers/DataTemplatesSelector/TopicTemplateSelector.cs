/*
 * Picks one of three XAML-set topic row templates from a topic's TopicPostion value.
 */
using MinoVan.Models.Shared.Enums;
using Xamarin.Forms;

namespace MinoVan.Client.App.Helpers.DataTemplatesSelector
{
    /// <summary>
    /// Picks the topic row by the topic's nesting depth (TopicPostion).
    /// </summary>
    public class TopicTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Topic { get; set; }
        public DataTemplate SubTopic { get; set; }
        public DataTemplate SubbSubTopic { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Models.Topic is qualified because this class's Topic property hides the type name
            // here. Non-topics, null and any other position all fall to the Topic template, so the
            // top level is the default.
            switch ((item as Models.Topic)?.TopicPostion)
            {
                case TopicPostion.SubTopic:
                    return SubTopic;
                case TopicPostion.SubbSubTopic:
                    return SubbSubTopic;
                default:
                    return Topic;
            }
        }
    }
}
