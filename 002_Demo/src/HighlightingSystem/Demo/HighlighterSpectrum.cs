/*
 * Holds a see-through flag, a random flag and a velocity; marked obsolete, with no methods.
 */
#pragma warning disable 414

using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HighlightingSystem.Demo
{
	[Obsolete]
	public class HighlighterSpectrum : MonoBehaviour
	{
		public bool seeThrough = true;
		public bool random = true;
		public float velocity = 0.13f;
	}
}
