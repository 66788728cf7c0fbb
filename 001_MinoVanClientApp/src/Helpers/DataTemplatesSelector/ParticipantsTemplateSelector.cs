using MinoVan.Client.App.Models;
using MinoVan.Models.Shared.Enums;
using Xamarin.Forms;

namespace MinoVan.Client.App.Helpers.DataTemplatesSelector
{
    /// <summary>
    /// Picks the participant row by the principal's type; groups get the tappable group row.
    /// </summary>
    public class ParticipantsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UserParticipant { get; set; }
        public DataTemplate GroupParticipant { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return (item as Principal)?.PrincipalType == PrincipalType.Group ? GroupParticipant : UserParticipant;
        }
    }
}
