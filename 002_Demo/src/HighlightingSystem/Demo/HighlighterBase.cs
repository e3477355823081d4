/*
 * Holds only a see-through flag; it is marked obsolete and has no methods.
 */
#pragma warning disable 414

using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HighlightingSystem.Demo
{
	[Obsolete]
	public class HighlighterBase : MonoBehaviour
	{
		public bool seeThrough = true;
	}
}
