/*
 * Base for banners shown on a scroll snap: reaching _openedPage raises OnOpen and reaching
 * _closedPage raises OnClose, with _currentStatus making each fire once per transition. When
 * _disableIfClose is set, the window is hidden at start and again once a scroll settles on the
 * closed page. OpenBanner shows the window before scrolling to the open page.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Zenject;
using Briralix;

public abstract class UIScrollSnapBanner : UIBannerManager
{
	[SerializeField]
	protected ScrollSnapBase _scrollSnap;
	[SerializeField]
	protected int _closedPage = 1;
	[SerializeField]
	protected int _openedPage;
	[SerializeField]
	protected bool _disableIfClose = true;

	[SerializeField]
	protected CanvasGroup _canvasGroup;

	//CoroutineManager
	[Inject]
	protected readonly CoroutineManager _coroutineManager;

	protected bool _currentStatus;


	protected override void Awake()
	{
		base.Awake();

		//Scroll event
		if (_scrollSnap != null)
		{
			_scrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChanged);
			_scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEnd);
		}
	}


	#region Banners Func
	protected virtual IEnumerator Start()
	{
		//Default behaviour
		if (_disableIfClose)
		{
			//Need wait trigers upper
			yield return new WaitForEndOfFrame();

			//disable if Close
			DisableWindow();
		}
	}

	//Event for Analytics -> test
	protected virtual void OnSelectionPageChanged(int page)
	{
		//Open
		if (page == _openedPage)
		{
			// Pages other than _openedPage and _closedPage leave the status unchanged and raise
			// nothing.
			if (!_currentStatus)
			{
				_currentStatus = true;
				OnOpen();
			}
		}
		//Close
		else if (page == _closedPage && _currentStatus)
		{
			_currentStatus = false;
			OnClose();
		}
	}

	//Disable
	protected virtual void OnSelectionChangeEnd(int page)
	{
		// Hiding waits for the scroll to finish on the closed page, so the closing slide stays
		// visible.
		if (page == _closedPage && !_currentStatus && _disableIfClose)
		{
			DisableWindow();
		}
	}

	//Banners
	public override void OpenBanner()
	{
		_coroutineManager.StartCoroutine(OpenBannerCoroutine());
	}

	//For ScrollSnap
	protected virtual IEnumerator OpenBannerCoroutine()
	{
		//Default behaviour
		if (_disableIfClose)
		{
			// With _disableIfClose, the window is enabled a frame before the page change so the
			// scroll snap runs on an active object.
			EnableWindow();
			//wait for normal init
			yield return null;
		}

		EnableWindow();
		_scrollSnap.ChangePage(_openedPage);
	}

	public override void CloseBanner()
	{
		_scrollSnap.ChangePage(_closedPage);
	}


	//Disable and Enable
	protected virtual void EnableWindow()
	{
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = 1;
			_canvasGroup.blocksRaycasts = true;
		}

		// this != null uses Unity's destroyed-object check, so a destroyed banner is left alone.
		if (this != null && gameObject != null && !gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
	}

	protected virtual void DisableWindow()
	{
		// With a CanvasGroup the window is only made invisible and unclickable and stays active;
		// without one, the GameObject is deactivated.
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = 0;
			_canvasGroup.blocksRaycasts = false;
		}
		else
		{
			if (this != null && gameObject != null)
			{
				gameObject.SetActive(false);
			}
		}
	}


	#endregion
}
