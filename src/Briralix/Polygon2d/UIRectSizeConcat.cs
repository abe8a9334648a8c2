/*
 * Sets this rect's height to the summed heights of the active rects in a list, times a factor.
 * _type chooses when this happens: Awake, Start, end of the first frame, or one frame later. NONE
 * never applies it.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class UIRectSizeConcat : MonoBehaviour
    {
        public enum Type
        {
            NONE,
            AWAKE,
            START,
            END_FRAME,
            SECOND_FRAME
        }

        [SerializeField]
        private Type _type;

        [SerializeField]
        private RectTransform _rect;
        [SerializeField]
        private RectTransform[] _rects;
        [SerializeField]
        private float _factor = 1;

        private void Awake()
        {
			if (_type == Type.AWAKE)
			{
				Apply();
			}
        }

        private IEnumerator Start()
        {
            switch (_type)
            {
				case Type.START:
					{
						Apply();
						break;
					}
				case Type.END_FRAME:
					{
						yield return new WaitForEndOfFrame();
						Apply();
						break;
					}
				case Type.SECOND_FRAME:
					{
						yield return null;
						Apply();
						break;
					}
			}
		}

		private void Apply()
		{
			// Width is kept and an empty list changes nothing. Example: active heights 100 and 50
			// with factor 1.2 give 180, and inactive entries are skipped.
			if (_rect != null && _rects.Length > 0)
				_rect.sizeDelta = new Vector2
				(
					_rect.sizeDelta.x,
					_rects.Where(r => r.gameObject.activeSelf).Sum(k => k.rect.height) * _factor
				);
		}
	}
}
