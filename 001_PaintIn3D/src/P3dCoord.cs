namespace PaintIn3D
{
	/// <summary>This tells you the index of a UV coordinate set.</summary>
	public enum P3dCoord
	{
		/// <summary>
		/// First is 0, so a cast to int gives the zero-based set index.
		/// </summary>
		First,
		Second,
		Third,
		Fourth
	}
}
