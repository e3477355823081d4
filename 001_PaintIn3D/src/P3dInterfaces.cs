using UnityEngine;

namespace PaintIn3D
{
	/// <summary>Any object that can be selected in the model browser will implement this.</summary>
	public interface IBrowsable
	{
		string GetCategory();

		string GetTitle();

		Texture2D GetIcon();

		/// <summary>
		/// Object resolves to UnityEngine.Object here, not System.Object.
		/// </summary>
		Object GetObject();
	}

	/// <summary>Any object that can be cloned will implement this.</summary>
	public interface IClone
	{
		/// <summary>
		/// Both matrices are passed by ref, so an implementation can read or replace the caller's
		/// matrices.
		/// </summary>
		void Transform(ref Matrix4x4 posMatrix, ref Matrix4x4 rotMatrix);
	}
}
