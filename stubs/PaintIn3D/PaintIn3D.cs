// Stand-in for the Paint in 3D asset's painting components, written for this build: nothing is
// painted. The components keep the values the game writes; P3dChannelCounter reports the painted
// share that the test driver sets, as the renderer would have counted it.
using UnityEngine;

namespace PaintIn3D
{
    /// <summary>A hit on a mesh's UV coords; only named by 001_PaintIn3D's IHitCoord, so it holds nothing.</summary>
    public struct P3dHit { }

    public class P3dPaintDecal : MonoBehaviour
    {
        public float Angle { get; set; }
        public Color Color { get; set; } = Color.white;
        // Above the 0.02 that CuppingController's tap test accepts, so a fresh ring is not a hit.
        public float Radius { get; set; } = 0.1f;
    }

    public class P3dPaintSphere : MonoBehaviour
    {
        public Color Color { get; set; } = Color.white;
    }
}

namespace PaintIn3D.Examples
{
    public class P3dChannelCounter : MonoBehaviour
    {
        /// <summary>Share of the texture painted (0..1) in channel A; set by the test driver.</summary>
        public float RatioA { get; set; }
    }

    // The game only switches the fading on and off (enabled).
    public class P3dGraduallyFade : MonoBehaviour { }
}
