/*
 * Persistent loading overlay that switches among three screen variants: an initialize screen for
 * first launch, a default screen, and a viewer screen that animates a caller-supplied image. The
 * first instance to run Initialize becomes the static Instance and survives scene loads. Show
 * blocks ordinary hiding until OnSceneLoaded re-enables it; that handler also hides after one
 * second when autoHide was requested. Hide(force) bypasses the block. Delayed and tween-waiting
 * hides share _hideCoroutine, which every Show stops first.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class UISplashScreen : MonoBehaviour, IInitializable
{
	public const string PrefabName = "UISplashScreen";

	[Serializable]
	public class Screen
	{
		[SerializeField] public Transform  Transform;
		[SerializeField] public IUITweener[] Tweeners;
	}

	[Serializable]
	public class ViewerScreen : Screen
	{
		[SerializeField] public RawImage                    _rawImage;
		[SerializeField] public UIRectTransformTweenPositition _imagePositionTweener;
		[SerializeField] public UIRectTransformTweenScale   _imageScaleTweener;
		[SerializeField] public UICanvasAlphaTween   _loadingPositionTweener;
		[SerializeField] public IUITweener          _loadingBackgroundTweener;

	}

	[Inject] private readonly MonoBehaviourManager _monoBehaviourManager;

	/// <summary>
	/// Set by the first Initialize only; later instances never replace it.
	/// </summary>
	private static UISplashScreen _instance;
	
	[SerializeField] private Screen           _defaultSplashScreen;
	[SerializeField] private Screen           _initializeSplashScreen;
	[SerializeField] private ViewerScreen     _viewerSplashScreen;
	/// <summary>
	/// Starts as the initialize screen. The first OnDisable switches it to the default screen, and
	/// Show with a RawImage switches it to the viewer screen.
	/// </summary>
	private                  Screen           _currentSplashScreen;
	/// <summary>
	/// False from a Show until the next scene load, during which a non-forced Hide does nothing.
	/// </summary>
	private bool            _canHide = true;
	private bool            _autoHide = true;

	private Coroutine _hideCoroutine;

	public static UISplashScreen Instance => _instance;

	public void Initialize()
	{
		// On a later instance this block is skipped, so its _currentSplashScreen stays null and
		// the null-conditional activation below does nothing.
		if (_instance == null)
		{
			_instance = this;
			DontDestroyOnLoad(this.gameObject);
			this._currentSplashScreen = this._initializeSplashScreen;
			
			this._defaultSplashScreen.Transform.gameObject.SetActive(false);
			this._viewerSplashScreen.Transform.gameObject.SetActive(false);
		}

		this._monoBehaviourManager.OnSceneLoadedSignal.AddListener(this.OnSceneLoaded);
		this._currentSplashScreen?.Transform.gameObject.SetActive(true);
	}

	private void Awake()
	{
		// _canHide starts true, so this hide always succeeds and the overlay begins inactive until
		// Show is called.
		Hide();
	}

	private void OnDisable()
	{
		// When the object deactivates while showing the initialize or viewer screen, it swaps back
		// to the default screen. For example, after the first-launch splash hides, the next plain
		// Show displays the default screen.
		if (this._currentSplashScreen != null && this._currentSplashScreen != this._defaultSplashScreen)
		{
			this._currentSplashScreen.Transform.gameObject.SetActive(false);
			this._currentSplashScreen = this._defaultSplashScreen;
			this._defaultSplashScreen.Transform.gameObject.SetActive(true);
		}
	}

	public void Show(bool autoHide = true)
	{			
		StopHidding();
		
		// An already visible overlay is left as is: tweens are not restarted and _autoHide keeps
		// its earlier value.
		if (gameObject.activeSelf) 
			return;
		
		this._canHide    = false;
		this._autoHide = autoHide;
		this.gameObject.SetActive(true);
		if (this._currentSplashScreen != null)
		{
			// Each tweener is reset before playing forward, so every Show starts its animation
			// from the beginning.
			foreach (IUITweener item in this._currentSplashScreen.Tweeners)
			{
                item.Reset();
				item.Play(true);
			}
		}
	}
	
	public void Show(RawImage image, Vector2 sizeDelta, Vector2 position, Action callback)
	{
		StopHidding();
		
		if (this.gameObject.activeSelf) return;

		// Centered anchors make anchoredPosition measured from the parent's center, which matches
		// the canvas-local point computed below.
		image.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
		image.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);

		// The root canvas is the ancestor canvas with no parent transform; First throws if there
		// is none. InverseTransformPoint turns the world position into that canvas's local space.
		Canvas canvas =  image.GetComponentsInParent<Canvas>().First(c => c.transform.parent == null);
		this._viewerSplashScreen._rawImage.rectTransform.anchoredPosition = canvas.transform.InverseTransformPoint(position);

		// With worldPositionStays false, the image keeps its local values, and the anchored
		// position and size are set right after the move.
		image.transform.SetParent(this._viewerSplashScreen._rawImage.transform.parent, false);
		image.rectTransform.anchoredPosition = this._viewerSplashScreen._rawImage.rectTransform.anchoredPosition;
		image.rectTransform.sizeDelta = sizeDelta;

		// The image's own position and scale tweens replace the stored ones but inherit their
		// finish values. The image therefore animates to the same end state as the placeholder it
		// replaces, and it must carry both tween components.
		UIRectTransformTweenPositition finishTweenImagePosition = this._viewerSplashScreen._imagePositionTweener;
		this._viewerSplashScreen._imagePositionTweener = image.GetComponent<UIRectTransformTweenPositition>();
		this._viewerSplashScreen._imagePositionTweener.SetFinishValue(finishTweenImagePosition.GetFinishValue());
		
		UIRectTransformTweenScale scaleTweenImagePosition = this._viewerSplashScreen._imageScaleTweener;
		this._viewerSplashScreen._imageScaleTweener = image.GetComponent<UIRectTransformTweenScale>();
		this._viewerSplashScreen._imageScaleTweener.SetFinishValue(scaleTweenImagePosition.GetFinishValue());

		// The old placeholder and its texture are destroyed, and the caller's image becomes the
		// placeholder that the next call will replace.
		if (this._viewerSplashScreen._rawImage.texture != null)
		{
			Destroy(this._viewerSplashScreen._rawImage.texture);
		}
		Destroy(this._viewerSplashScreen._rawImage.gameObject);
		
		this._viewerSplashScreen._rawImage = image;
		this._viewerSplashScreen._loadingPositionTweener.Reset();
		
		
		if (this._currentSplashScreen != this._viewerSplashScreen)
		{
			this._currentSplashScreen.Transform.gameObject.SetActive(false);
			this._currentSplashScreen = this._viewerSplashScreen;
			this._currentSplashScreen.Transform.gameObject.SetActive(true);
		}
		
		// autoHide is false here, so a scene load will not hide the viewer splash; it stays until
		// Hide is called explicitly.
		this.Show(false);
		
		this._viewerSplashScreen._imagePositionTweener.Reset();
		this._viewerSplashScreen._imageScaleTweener.Reset();
		
		this._viewerSplashScreen._imagePositionTweener.Play(true, null);
		this._viewerSplashScreen._imageScaleTweener.Play(true, null);
		this._viewerSplashScreen._loadingPositionTweener.Play(true, null);
		this._viewerSplashScreen._loadingBackgroundTweener.Reset();
		// The callback runs once all four viewer tweens stop. This coroutine is not stored in
		// _hideCoroutine, so StopHidding does not cancel it.
		this.StartCoroutine(this.WaitingTweensCoroutine(callback.Invoke));
	}

	private void StopHidding()
	{
		if (this._hideCoroutine != null)
		{
			StopCoroutine(this._hideCoroutine);
		}
	}

	public void Hide(bool force = false)
	{
		// force skips the _canHide block that Show sets.
		if (_canHide || force)
		{
			if (_currentSplashScreen != null)
			{
				foreach (IUITweener item in _currentSplashScreen.Tweeners)
				{
					item.Stop();
				}
			}
			gameObject.SetActive(false);
		}
	}

	public void Hide(float delay)
	{
		// Coroutines cannot start on an inactive object, so in that case it hides at once, which
		// is still subject to _canHide.
		if (this.gameObject.activeInHierarchy)
		{
			this._hideCoroutine = StartCoroutine(this.HideCoroutine(delay));
		}
		else
		{
			this.Hide();
		}
	}
	
	public void Hide(Action callback, bool force = false)
	{
		// While the viewer screen is active, the loading indicator plays backward and the
		// background tween plays before the overlay hides.
		if (this._viewerSplashScreen.Transform.gameObject.activeSelf)
		{
			this._viewerSplashScreen._loadingPositionTweener.Play(false, null);
			this._viewerSplashScreen._loadingBackgroundTweener.Play(true);
		}
		
		// If the overlay is not in the active hierarchy, the callback runs immediately and no hide
		// is attempted.
		if (this.gameObject.activeInHierarchy)
		{
			this._hideCoroutine = StartCoroutine(this.WaitingTweensCoroutine(() =>
			{
				this.Hide(force);
				callback();
			}));
		}
		else
		{
			callback();
		}
	}

	private IEnumerator HideCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		this.Hide();
		_hideCoroutine = null;
	}

	private IEnumerator WaitingTweensCoroutine(Action callback)
	{
		// Polled each frame. All four viewer tweens must be inactive, even when the current screen
		// is not the viewer one.
		yield return new WaitUntil(() => !this._viewerSplashScreen._imageScaleTweener.Active &&
		                                 !this._viewerSplashScreen._imagePositionTweener.Active &&
		                                 !this._viewerSplashScreen._loadingBackgroundTweener.Active &&
		                                 !this._viewerSplashScreen._loadingPositionTweener.Active);
		callback();
		this._hideCoroutine = null;
	}

	private void OnApplicationQuit()
	{
		Destroy(this.gameObject);
	}

	private void OnSceneLoaded()
	{
		this._canHide = true;
		if (this._autoHide)
		{
			// Auto-hide waits one second after the scene load.
			this.Hide(1f);
		}
	}
}
