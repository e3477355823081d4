// Stand-in for Cinemachine's virtual cameras, written for this build: only the priority the game
// sets is kept; no camera is moved or blended (the live camera would be the highest priority).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCameraBase : MonoBehaviour
    {
        // 10 is what a camera carries before the game sets it (the game uses 2, 10 and 12).
        public int Priority = 10;
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase { }
}
