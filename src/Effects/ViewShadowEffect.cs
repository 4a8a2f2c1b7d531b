using Xamarin.Forms;

namespace SolmeVel.Effects
{
    // A drop shadow under a view, drawn by the phones' effect of this name.
    public class ViewShadowEffect : RoutingEffect
    {
        public ViewShadowEffect() : base("SolmeVel.ViewShadowEffect")
        {
        }

        public float Radius { get; set; }

        public float DistanceX { get; set; }

        public float DistanceY { get; set; }

        public Color Color { get; set; }
    }
}
