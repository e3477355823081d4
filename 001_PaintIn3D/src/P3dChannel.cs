namespace PaintIn3D
{
	/// <summary>This tells you the channel in a RGBA image.</summary>
	public enum P3dChannel
	{
		/// <summary>
		/// Implicit values run Red=0 to Alpha=3, so reordering changes stored integers.
		/// </summary>
		Red,
		Green,
		Blue,
		Alpha
	}
}
