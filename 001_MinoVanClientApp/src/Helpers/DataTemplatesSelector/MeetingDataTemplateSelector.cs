/*
 * Lets a list choose between two row templates, set from XAML, by whether each meeting is
 * published.
 */
using MinoVan.Client.App.Models;
using Xamarin.Forms;

namespace MinoVan.Client.App.Helpers.DataTemplatesSelector
{
    /// <summary>
    /// Picks the meeting row by the meeting's IsPublished flag.
    /// </summary>
    public class MeetingDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PublishedMeeting { get; set; }
        public DataTemplate NotPublishedMeeting { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Anything that is not a Meeting, null included, gets NotPublishedMeeting. A property
            // that XAML never set returns null.
            return item is Meeting meeting && meeting.IsPublished ? PublishedMeeting : NotPublishedMeeting;
        }
    }
}
