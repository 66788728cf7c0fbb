/*
 * Draws a light gray box whose opacity is driven by a looping one-second animation that starts as
 * soon as the view is constructed.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    public class SkeletonView : BoxView
    {
        public SkeletonView()
        {
            BackgroundColor = Color.LightGray;
            var animation = new Animation();
            animation.WithConcurrent((f) => Opacity = f, 0.2, 1, Easing.Linear);
            animation.WithConcurrent((f) => Opacity = f, 1, 0.2, Easing.Linear);
            // The repeat callback always returns true, so the animation restarts after every 1000
            // ms cycle and never stops by itself.
            this.Animate("FadeInOut", animation, 16, 1000, Easing.Linear, null, () => true);
        }
    }
}
