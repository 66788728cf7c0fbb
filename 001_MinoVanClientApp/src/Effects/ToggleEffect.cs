using Xamarin.Forms;

namespace MinoVan.Client.App.Effects
{
    /// <summary>
    /// Routes to the platform toggle effect registered as "MinoVan.ToggleEffect"; where no platform
    /// registers one, the switch keeps its default look.
    /// </summary>
    public class ToggleEffect : RoutingEffect
    {
        public ToggleEffect() : base("MinoVan.ToggleEffect")
        {
        }
    }
}
