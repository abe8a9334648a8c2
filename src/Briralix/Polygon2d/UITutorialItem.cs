/*
 * Advances one tutorial step by setting the finger animator's integer parameter to step and moving
 * the scroll snap forward one page. It returns true and hides the snap once that page is the last;
 * with three pages, moving from page 1 returns true.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
namespace Briralix.Polygon2d
{
	public class UITutorialItem : MonoBehaviour
	{
        [SerializeField] private ScrollSnapBase _scrollSnap;
		[SerializeField] private Animator _fingersAnimator;
		[SerializeField] private string _triggerName;

		public bool NextAction(int step)
		{
			_scrollSnap.gameObject.SetActive(true);
			_fingersAnimator.SetInteger(_triggerName, step);
			int newIndex = _scrollSnap.CurrentPage + 1;
			if (newIndex < _scrollSnap.ChildObjects.Length)
			{
				_scrollSnap.ChangePage(newIndex);
			}
			if (newIndex == _scrollSnap.ChildObjects.Length - 1)
			{
				_scrollSnap.gameObject.SetActive(false);
				return true;
			}
			return false;
		}
	}
}
