/*
 * Buy button whose SetActive passes the activation flag and coroutine manager to each assigned
 * tweener's Play.
 */
using UnityEngine;
using Briralix;
using Briralix.Polygon2d;

public class UISelectedBannerPaidBuyButton : UIPaidBannerBuyButton
{
    [SerializeField] private IUITweener[] _tweeners;

    public void SetActive(bool activate, CoroutineManager coroutineManager)
    {
        foreach (var tweener in _tweeners)
        {
            tweener.Play(activate, coroutineManager, null);
        }
    }
}
