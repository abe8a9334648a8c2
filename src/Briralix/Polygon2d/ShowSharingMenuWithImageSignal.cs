/*
 * Immutable message pairing a sharing-menu status with a function that returns the image texture
 * when it is invoked.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
	public class ShowSharingMenuWithImageSignal
	{
		public readonly GameEnums.SharingMenuStatus Status;
		public readonly System.Func<Texture> Texture;

		public ShowSharingMenuWithImageSignal(GameEnums.SharingMenuStatus status, System.Func<Texture> texture)
		{
			Status = status;
			Texture = texture;
		}
	}
}
