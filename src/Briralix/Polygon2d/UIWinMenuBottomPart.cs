/*
 * On 3:4 screens, once at start, shrinks the bottom part to its configured height and hides the
 * listed items. Other screens keep the layout as authored.
 */
namespace Briralix.Polygon2d
{
    using UnityEngine;
    using UnityEngine.UI;

    public class UIWinMenuBottomPart : MonoBehaviour
    {
        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private float _height34;
        [SerializeField] private GameObject[] _disabledItems;

        private void Start()
        {
            if (DisplayInfo.Check34Screen())
            {
                _layoutElement.preferredHeight = _height34;
                foreach (var item in _disabledItems)
                {
                    item.SetActive(false);
                }
            }
        }
    }
}
