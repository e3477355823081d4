/*
 * Holds flashing settings: a see-through flag, start and end colors, a delay and a frequency;
 * marked obsolete, with no methods.
 */
#pragma warning disable 414

using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HighlightingSystem.Demo
{
	[Obsolete]
	public class HighlighterFlashing : MonoBehaviour
	{
		public bool seeThrough = true;
		public Color flashingStartColor = Color.blue;
		public Color flashingEndColor = Color.cyan;
		public float flashingDelay = 2.5f;
		public float flashingFrequency = 2.0f;
	}
}
