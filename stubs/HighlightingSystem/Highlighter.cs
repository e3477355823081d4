// Stand-in for the Highlighting System asset's Highlighter, written for this build: it keeps the
// settings the game writes; nothing is drawn (enabled says whether the outline would show).
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        public bool overlay;
        public bool tween;
        public Gradient tweenGradient = new Gradient();
    }
}
