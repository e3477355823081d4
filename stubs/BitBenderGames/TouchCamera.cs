// Stand-in for the Mobile Touch Camera asset (BitBenderGames), written for this build. While the
// camera is enabled, a press that does not start over UI pans it as it is dragged: the camera
// moves in its own view plane so that the point of the ground under the finger stays under it
// (the ground: the plane through the world's origin square to the camera's view). The game
// switches these components on and off; the input controller has no work of its own here.
using UnityEngine;
using UnityEngine.EventSystems;

namespace BitBenderGames
{
    public class MobileTouchCamera : MonoBehaviour
    {
        bool dragging;
        Vector3 last;

        void Update()
        {
            if (Input.GetMouseButtonDown(0)) dragging = !EventSystem.current.IsPointerOverGameObject(0);
            else if (dragging) transform.position += Ground(last) - Ground(Input.mousePosition);
            last = Input.mousePosition;
            dragging &= Input.GetMouseButton(0);
        }

        void OnDisable() => dragging = false;

        Vector3 Ground(Vector3 screen)
        {
            Ray ray = GetComponent<Camera>().ScreenPointToRay(screen);
            return ray.origin + ray.direction * (Vector3.Dot(-transform.position, transform.forward) / Vector3.Dot(ray.direction, transform.forward));
        }
    }

    public class TouchInputController : MonoBehaviour { }
}
