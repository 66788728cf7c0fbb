/*
 * Declares a subclass of Entry that adds no members and keeps Entry's behavior unchanged.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    public class SearchMeetingEntry : Entry
    {
        public SearchMeetingEntry()
        {
        }
    }
}
