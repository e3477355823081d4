// Stand-in for the Scratch Card asset, written for this build: nothing is drawn or erased.
// EraseProgress reports the share scratched off, which the test driver sets (Progress).
using UnityEngine;

public class ScratchCardManager : MonoBehaviour { }

public class EraseProgress : MonoBehaviour
{
    /// <summary>Share of the card scratched off (0..1); set by the test driver.</summary>
    public float Progress;

    public float GetProgress() => Progress;
}
