// Stand-in for the A* Pathfinding Project, written for this build: there is no graph and no path
// search. An AIPath walks in a straight line toward its AIDestinationSetter's target at maxSpeed,
// and reports arrival and distance from where it stands now (so they are never stale after the
// target changes). It does not turn the walker to face its way.
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    // No graph to rebuild.
    public void Scan() { }
}

namespace Pathfinding
{
    public class AIDestinationSetter : MonoBehaviour
    {
        public Transform target;
    }

    public class AIPath : MonoBehaviour
    {
        // Within this distance of the target the walker counts as arrived and stops.
        private const float EndReachedDistance = 0.2f;

        public bool canMove = true;
        // 1 until the game or a test sets it (the prefab value is not known here).
        public float maxSpeed = 1f;

        // Looked up each time rather than kept, so a clone never points at its original's setter.
        private Transform Target
        {
            get
            {
                AIDestinationSetter setter = GetComponent<AIDestinationSetter>();
                return setter != null ? setter.target : null;
            }
        }

        /// <summary>Straight-line distance to the target; infinity with no target.</summary>
        public float remainingDistance
        {
            get
            {
                Transform t = Target;
                return t != null ? Vector3.Distance(transform.position, t.position) : float.PositiveInfinity;
            }
        }

        public bool reachedDestination => remainingDistance <= EndReachedDistance;

        private void Update()
        {
            Transform t = Target;
            if (!canMove || t == null || reachedDestination) return;
            transform.position = Vector3.MoveTowards(transform.position, t.position, maxSpeed * Time.deltaTime);
        }
    }
}
