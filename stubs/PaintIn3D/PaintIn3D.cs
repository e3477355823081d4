// Stand-in for the Paint in 3D asset's painting components, written for this build: no texture is
// drawn. A model's channel A is kept on a plain grid over its collider's box; a paint sphere paints
// its colour's alpha into the grid of each counted model it touches, each frame, and the channel
// counter reports the mean of that grid, as the renderer would have counted the texture.
using System;
using System.Linq;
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
        /// <summary>The sphere's radius in world units (the scene's to set).</summary>
        public float Radius { get; set; } = 0.1f;

        void Update()
        {
            foreach (GameObject go in Host.AllSceneObjects().Where(g => g.activeInHierarchy).ToList())
                foreach (Examples.P3dChannelCounter counter in go.components.OfType<Examples.P3dChannelCounter>())
                    counter.Paint(transform.position, Radius, Color.a);
        }
    }
}

namespace PaintIn3D.Examples
{
    public class P3dChannelCounter : MonoBehaviour
    {
        const int Cells = 16;
        float[] grid;

        /// <summary>Channel A of the model's texture as made: 0 clean, 1 covered (the scene's to say).</summary>
        public float StartA;

        /// <summary>Share of the texture painted (0..1) in channel A: the mean of the grid.</summary>
        public float RatioA => Grid().Average();

        float[] Grid() => grid ??= Enumerable.Repeat(StartA, Cells * Cells).ToArray();

        /// <summary>Paints alpha into the cells of the grid within radius of a point, measured
        /// along the model's surface (the two largest axes of its collider's box).</summary>
        internal void Paint(Vector3 at, float radius, float alpha)
        {
            Collider c = GetComponent<Collider>();
            if (c == null || !c.enabled || !Near(c.bounds, at, radius)) return;
            Bounds b = c.LocalBounds;
            Vector3 s = Vector3.Scale(b.size, transform.lossyScale);
            int n = Enumerable.Range(0, 3).OrderBy(k => Math.Abs(s[k])).First(), u = (n + 1) % 3, v = (n + 2) % 3;
            Vector3 axis = Vector3.zero;
            axis[n] = 1;
            Vector3 normal = (transform.TransformPoint(b.center + axis) - transform.TransformPoint(b.center)).normalized;
            float[] cells = Grid();
            for (int i = 0; i < Cells; i++)
                for (int j = 0; j < Cells; j++)
                {
                    Vector3 local = b.center;
                    local[u] += ((i + 0.5f) / Cells - 0.5f) * b.size[u];
                    local[v] += ((j + 0.5f) / Cells - 0.5f) * b.size[v];
                    Vector3 d = at - transform.TransformPoint(local);
                    if ((d - normal * Vector3.Dot(d, normal)).magnitude <= radius) cells[i * Cells + j] = alpha;
                }
        }

        static bool Near(Bounds box, Vector3 p, float radius)
        {
            float sum = 0;
            for (int k = 0; k < 3; k++)
            {
                float gap = Math.Max(0, Math.Abs(p[k] - box.center[k]) - box.size[k] / 2);
                sum += gap * gap;
            }
            return sum <= radius * radius;
        }
    }

    // The game only switches the fading on and off (enabled).
    public class P3dGraduallyFade : MonoBehaviour { }
}
