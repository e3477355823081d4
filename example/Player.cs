using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The player's finger on the stand-in host: the pointer put over an object on screen, pressed,
/// moved and released, frame by frame. The example's tap:, hold: and drag: steps and the tests
/// play through it; what the pointer reaches is the engine's and the game's to find.
/// </summary>
public static class Player
{
    public const float Frame = 1f / 30f;

    /// <summary>The camera that shows: the main one, else the enabled one.</summary>
    public static Camera Shown => Camera.main ?? UnityEngine.Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

    /// <summary>The object at a hierarchy path as GameObject.Find takes it, where a name may end
    /// in [n]: the n-th (from 0) of the active objects of that name that the path reaches.</summary>
    public static GameObject Find(string path)
    {
        if (!path.Contains('[')) return GameObject.Find(path);
        System.Collections.Generic.IEnumerable<Transform> reached = null;
        foreach (string part in path.TrimStart('/').Split('/'))
        {
            Match m = Regex.Match(part, @"^(.*)\[(\d+)\]$");
            string name = m.Success ? m.Groups[1].Value : part;
            reached = (reached == null ? UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => !path.StartsWith("/") || t.parent == null)
                : reached.SelectMany(t => Enumerable.Range(0, t.childCount).Select(t.GetChild)))
                .Where(t => t.name == name && t.gameObject.activeInHierarchy).ToList();
            if (m.Success) reached = reached.Skip(int.Parse(m.Groups[2].Value)).Take(1).ToList();
        }
        return reached.FirstOrDefault()?.gameObject;
    }

    /// <summary>An object's rectangle on screen (its lower left corner and its size): a UI
    /// object's RectTransform (its position is its centre in screen pixels, its size sizeDelta by
    /// its scale), else its collider's box (or its position) as the camera that shows sees it.</summary>
    public static (Vector2 min, Vector2 size) ScreenRect(GameObject go)
    {
        if (go.transform is RectTransform r)
        {
            Vector3 s = r.lossyScale;
            Vector2 size = new Vector2(r.sizeDelta.x * Math.Abs(s.x), r.sizeDelta.y * Math.Abs(s.y));
            return (new Vector2(r.position.x - size.x / 2, r.position.y - size.y / 2), size);
        }
        Collider c = go.GetComponent<Collider>();
        Bounds b = c != null ? c.bounds : new Bounds(go.transform.position, Vector3.zero);
        var corners = Enumerable.Range(0, 8).Select(i => Shown.WorldToScreenPoint(
            b.center + Vector3.Scale(b.size / 2, new Vector3(i % 2 * 2 - 1, i / 2 % 2 * 2 - 1, i / 4 * 2 - 1)))).ToList();
        float x0 = corners.Min(p => p.x), y0 = corners.Min(p => p.y);
        return (new Vector2(x0, y0), new Vector2(corners.Max(p => p.x) - x0, corners.Max(p => p.y) - y0));
    }

    /// <summary>The centre of an object on screen.</summary>
    public static Vector3 ScreenPoint(GameObject go)
    {
        var (min, size) = ScreenRect(go);
        return new Vector3(min.x + size.x / 2, min.y + size.y / 2, 0);
    }

    /// <summary>Over the object, pressed one frame, released.</summary>
    public static void Tap(GameObject go) => Hold(go, Frame);

    /// <summary>Over the object, pressed for the given seconds, released.</summary>
    public static void Hold(GameObject go, float seconds)
    {
        Vector3 p = ScreenPoint(go);
        Move(seconds, _ => p);
    }

    /// <summary>Pressed over the object, the pointer sweeping back and forth across it (one sweep
    /// each quarter second) while it goes down the object and back up, then released.</summary>
    public static void Drag(GameObject go, float seconds)
    {
        var (min, size) = ScreenRect(go);
        Move(seconds, t => new Vector3(min.x + size.x * Triangle(t * 2), min.y + size.y * (1 - Triangle(t / seconds)), 0));
    }

    /// <summary>Pressed at one screen point, moved in a straight line to another over the given
    /// seconds, released.</summary>
    public static void Stroke(Vector3 from, Vector3 to, float seconds) => Move(seconds, t => Vector3.Lerp(from, to, t / seconds));

    /// <summary>Presses, plays frames with the pointer where the path puts it at each time, and
    /// releases at the last point.</summary>
    public static void Move(float seconds, Func<float, Vector3> path)
    {
        Host.Pointer(path(0));
        Host.Mouse(0, true);
        for (float t = 0; t < seconds - 1e-4f; t += Frame)
        {
            Host.Step(Frame);
            Host.Pointer(path(Math.Min(t + Frame, seconds)));
        }
        Host.Mouse(0, false);
        Host.Step(Frame);
    }

    /// <summary>0 → 1 → 0 as x goes 0 → 0.5 → 1, repeating.</summary>
    static float Triangle(float x)
    {
        x -= (float)Math.Floor(x);
        return x < 0.5f ? x * 2 : 2 - x * 2;
    }
}
