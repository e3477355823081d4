/*
 * Holds a see-through flag and a color, cyan by default; marked obsolete, with no methods.
 */
#pragma warning disable 414

using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HighlightingSystem.Demo
{
	[Obsolete]
	public class HighlighterConstant : MonoBehaviour
	{
		public bool seeThrough = true;
		public Color color = Color.cyan;
	}
}
