using UnityEngine;

namespace PaintIn3D
{
	/// <summary>Called by the input methods to paint using a hit point.</summary>
	public interface IHitPoint
	{
		/// <summary>
		/// All hit interfaces share the same leading parameters in the same order: preview,
		/// priority, pressure, seed.
		/// </summary>
		void HandleHitPoint(bool preview, int priority, float pressure, int seed, Vector3 position, Quaternion rotation);
	}

	/// <summary>Called by the input methods to paint using a hit UV coord.</summary>
	public interface IHitCoord
	{
		/// <summary>
		/// This takes a P3dHit in place of a world position.
		/// </summary>
		void HandleHitCoord(bool preview, int priority, float pressure, int seed, P3dHit hit, Quaternion rotation);
	}

	/// <summary>Called by the input methods to paint using a hit line.</summary>
	public interface IHitLine
	{
		/// <summary>
		/// The line runs from position to endPosition.
		/// </summary>
		void HandleHitLine(bool preview, int priority, float pressure, int seed, Vector3 position, Vector3 endPosition, Quaternion rotation);
	}

	/// <summary>Called by the input methods to paint using a hit triangle.</summary>
	public interface IHitTriangle
	{
		void HandleHitTriangle(bool preview, int priority, float pressure, int seed, Vector3 positionA, Vector3 positionB, Vector3 positionC, Quaternion rotation);
	}

	/// <summary>Called by the input methods to paint using a hit quad.</summary>
	public interface IHitQuad
	{
		/// <summary>
		/// The quad is given as two line pairs: position to endPosition, and position2 to
		/// endPosition2.
		/// </summary>
		void HandleHitQuad(bool preview, int priority, float pressure, int seed, Vector3 position, Vector3 endPosition, Vector3 position2, Vector3 endPosition2, Quaternion rotation);
	}
}
