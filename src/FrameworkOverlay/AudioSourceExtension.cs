/*
 * Calls Stop only on a non-null AudioSource, letting callers skip their own check.
 */
using UnityEngine;

namespace FrameworkOverlay {



	public static class AudioSourceExtension {
		public static void SafeStop(this AudioSource audioSource) {
			if (audioSource != null) {
				audioSource.Stop();
			}
		}
	}
}
