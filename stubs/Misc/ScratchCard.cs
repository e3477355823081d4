// Stand-in for the Scratch Card asset, written for this build: nothing is drawn. The eraser is the
// pointer: while button 0 is held, the cells of a plain grid over the card's rect on screen that
// the pointer passes over (within the brush) are scratched off, and EraseProgress reports their share.
using System;
using System.Linq;
using UnityEngine;

public class ScratchCardManager : MonoBehaviour { }

public class EraseProgress : MonoBehaviour
{
    const int Cells = 16;
    readonly bool[] erased = new bool[Cells * Cells];
    Vector3? last;

    /// <summary>Share of the card scratched off (0..1).</summary>
    public float GetProgress() => erased.Count(e => e) / (float)erased.Length;

    /// <summary>Erases along the pointer's path since the last frame; the card's rect is its
    /// RectTransform on screen (position its centre, sizeDelta by its scale), the brush a quarter
    /// of its smaller side.</summary>
    void Update()
    {
        Vector3 now = Input.mousePosition;
        if (!Input.GetMouseButton(0) || !(transform is RectTransform r)) { last = null; return; }
        Vector2 size = new Vector2(r.sizeDelta.x * Math.Abs(r.lossyScale.x), r.sizeDelta.y * Math.Abs(r.lossyScale.y));
        float brush = Math.Min(size.x, size.y) / 4;
        Vector3 from = last ?? now;
        int steps = 1 + (int)(Vector3.Distance(from, now) / (brush / 2));
        for (int k = 0; k <= steps; k++)
        {
            Vector3 p = Vector3.Lerp(from, now, k / (float)steps);
            for (int i = 0; i < Cells; i++)
                for (int j = 0; j < Cells; j++)
                {
                    Vector3 cell = new Vector3(r.position.x + ((i + 0.5f) / Cells - 0.5f) * size.x, r.position.y + ((j + 0.5f) / Cells - 0.5f) * size.y, 0);
                    if (Vector3.Distance(cell, new Vector3(p.x, p.y, 0)) <= brush) erased[i * Cells + j] = true;
                }
        }
        last = now;
    }
}
