// Stand-in for the Mobile Touch Camera asset (BitBenderGames), written for this build: the game
// only switches these components on and off (enabled), so they do nothing.
using UnityEngine;

namespace BitBenderGames
{
    public class MobileTouchCamera : MonoBehaviour { }

    public class TouchInputController : MonoBehaviour { }
}
