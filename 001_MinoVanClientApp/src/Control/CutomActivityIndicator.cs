using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    /// <summary>
    /// Has no content of its own and draws nothing without a platform renderer.
    /// </summary>
    public class CutomActivityIndicator : View
    {
        
    }
}
