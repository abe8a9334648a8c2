/*
 * Signal payload naming the audio clip that should stop playing.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
	public class OnStopAudioClipSignal
	{
		public readonly AudioClip Clip;

		public OnStopAudioClipSignal(AudioClip clip)
		{
			Clip = clip;
		}
	}
}
