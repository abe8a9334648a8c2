/*
 * Signal payload naming the audio clip that should start playing.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
	public class OnPlayAudioClipSignal
	{
		public readonly AudioClip Clip;

		public OnPlayAudioClipSignal(AudioClip clip)
		{
			Clip = clip;
		}
	}
}
