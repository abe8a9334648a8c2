using UnityEngine;

namespace Briralix.Polygon2d
{
	/// <summary>
	/// Carries the texture of a list image once it has loaded.
	/// </summary>
	public class OnUIImageLoadImageSignal
	{
		public readonly Texture Texture;

		public OnUIImageLoadImageSignal(Texture texture)
		{
			Texture = texture;
		}
	}
}
