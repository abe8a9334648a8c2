/*
 * Tutorial overlay with a back button, a snap of instruction pages and a finger animation.
 * Initialize, run by the injection container, points the canvas at the UI camera, hides the
 * overlay unless the view mode is Tutorial, and initializes SetCanvasBounds if one is attached.
 * NextAction passes the step to the animator and advances one page.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UITutorialMenu : MonoBehaviour, IInitializable
{
	public const string PrefabName = "UITutorialMenu";

    [SerializeField]
	private Button _backButton;
	
    [SerializeField]
    private ScrollSnapBase _scrollSnap;

    [SerializeField]
	private Animator _fingersAnimator;
	
	[SerializeField]
	private string _triggerName;

    [Inject]
    private readonly UIViewerMenu _viewerMenu;

    [Inject]
    protected readonly UICamera _uiCamera;

    public void Initialize()
	{
		GetComponent<Canvas>().worldCamera = _uiCamera.Camera;
		
		if (RuntimeGameConfig.ViewMode != GameEnums.ImageListMode.Tutorial)
		{
			gameObject.SetActive(false);
		}
		else
		{
			_backButton.gameObject.SetActive(true);
		}
	    
	    if (GetComponent<SetCanvasBounds>() != null)
	    {
		    GetComponent<SetCanvasBounds>().Initialize();
	    }
	}
	
	private void Awake()
	{
		_backButton.onClick.AddListener(_viewerMenu.SaveBeforeBack);
	}

	public void NextAction(int step)
	{
		_scrollSnap.gameObject.SetActive(true);
		_fingersAnimator.SetInteger(_triggerName, step);
		
		var page = _scrollSnap.CurrentPage + 1;
		if (page < _scrollSnap.ChildObjects.Length)
		{
			_scrollSnap.ChangePage(page);
		}

		// With four pages, a call from page 2 moves to page 3, which is the last, so the snap and
		// back button are hidden at once.
		if (page == _scrollSnap.ChildObjects.Length - 1)
		{
			_scrollSnap.gameObject.SetActive(false);
			_backButton.gameObject.SetActive(false);
		}
	}
}
