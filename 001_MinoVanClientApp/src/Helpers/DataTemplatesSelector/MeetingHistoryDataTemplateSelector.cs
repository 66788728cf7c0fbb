/*
 * Chooses a row template for a meeting history list from the kind of output each item records.
 * There is one template per output type, and all four are assigned from XAML.
 */
using MinoVan.Client.App.Models;
using MinoVan.Models.Shared.Enums;
using Xamarin.Forms;

namespace MinoVan.Client.App.Helpers.DataTemplatesSelector
{
    /// <summary>
    /// Picks the history row by the item's MeetingOutputType.
    /// </summary>
    public class MeetingHistoryDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Undefined { get; set; }
        public DataTemplate Task { get; set; }
        public DataTemplate Decision { get; set; }
        public DataTemplate Minutes { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The null-conditional cast turns null or any item that is not a
            // MeetingTypeHistoryItem into a null switch value. That value falls to default and
            // gets Undefined, as does any output type without a case here.
            switch ((item as MeetingTypeHistoryItem)?.MeetingOutputType)
            {
                case MeetingOutputType.Task:
                    return Task;
                case MeetingOutputType.Decision:
                    return Decision;
                case MeetingOutputType.Minutes:
                    return Minutes;
                default:
                    return Undefined;
            }
        }
    }
}
