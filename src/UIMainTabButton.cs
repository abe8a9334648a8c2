/*
 * Tab button state: Activate and Deactivate play every assigned tweener forward or back through a
 * coroutine manager. That manager is read through a static pointing at the first button to wake,
 * so all buttons share that one's injected instance.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Button with collection of active UITween components.
/// </summary>
public partial class UIMainTabButton : MonoBehaviour
{
    #region Inspector properties and methods

    [SerializeField]
    private Button _button;
    [SerializeField]
    private IUITweener[] _activeTweeners;

    #endregion //Inspector properties and methods

    #region Injection

    [Inject]
    private CoroutineManager coroutineManager;

    #endregion //Injection

    #region Private properties and methods

    private static UIMainTabButton _instance;

    /// <summary>
    /// Throws if no UIMainTabButton has run Awake yet.
    /// </summary>
    protected static CoroutineManager _coroutineManager => _instance.coroutineManager;

    #endregion //Private properties and methods

    #region Monobehaviour

    protected virtual void Awake()
    {
        if (_instance == null)
            _instance = this;
    }

    #endregion //Monobehaviour

    #region Private properties and methods

    private static void OnClick()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.Button);
    }

    #endregion //Private properties and methods

    #region Public properties and methods

    public void Activate()
    {
        SetStatus(true);
    }
    public void Deactivate()
    {
        SetStatus(false);
    }
    #endregion //Public properties and methods
    void SetStatus(bool status)
    {
        // Tweens are started without a completion callback, so callers are not told when they
        // finish.
        foreach (var tween in _activeTweeners)
            tween.Play(status, _coroutineManager);
    }
}
