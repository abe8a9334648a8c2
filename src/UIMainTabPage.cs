/*
 * Shows or hides one main tab page. With tweeners assigned, all of them play together and only the
 * first reports completion to OnStatusChanged, which switches the grid content off after a hide.
 * Without tweeners, the canvas group is set at once and OnStatusChanged is not called. Activate
 * turns the grid content on before showing.
 */
using UnityEngine;

using Zenject;

using UnityEngine.SocialPlatforms;

public class UIMainTabPage : MonoBehaviour
{
    #region Inspector properties and methods

    [SerializeField]
    protected CanvasGroup _canvasGroup;
    [SerializeField]
    private IUITweener[] _canvasTweeners;
    [SerializeField]
    private GameObject _gridContent;

    #endregion //Inspector properties and methods

    #region Injection

    [Inject]
    private readonly CoroutineManager _coroutineManager;

    #endregion //Injection

    #region Public properties and methods

    public virtual void Activate()
    {
        if (_gridContent != null)
            _gridContent.gameObject.SetActive(true);

        SetStatus(true);
    }
    public virtual void Deactivate()
    {
        SetStatus(false);
    }
    #endregion //Public properties and methods

    #region Private properties and methods

    protected virtual void SetStatus(bool status)
    {
        if (_canvasTweeners.Length > 0)
        {
            // Only the first tweener gets the callback, so OnStatusChanged runs once per change
            // and follows that tweener's timing.
            bool first = true;
            foreach (var tween in _canvasTweeners)
            {
                if (first)
                {
                    tween.Play(status, _coroutineManager, () => { OnStatusChanged(status); });
                    first = false;
                }
                else
                    tween.Play(status, _coroutineManager);
            }
        }
        else
        {
            // Alpha and input change together, so a hidden page also stops taking clicks.
            _canvasGroup.alpha = status ? 1 : 0;
            _canvasGroup.blocksRaycasts = _canvasGroup.interactable = status;
        }
    }
    protected virtual void OnStatusChanged(bool status)
    {
        if (!status && _gridContent != null)
            _gridContent.gameObject.SetActive(false);
    }
    #endregion //Private properties and methods
}
