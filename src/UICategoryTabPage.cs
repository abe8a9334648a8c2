/*
 * One category page in the tab browser, extending the preview image list. Initialize points the
 * list's occlusion helper at the shared ScrollRect, with this page as its content, and then runs
 * the base list setup. Activate and Deactivate show or hide the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICategoryTabPage : UIPreviewImageList
{
	[SerializeField]
    private CanvasGroup _canvasGroup;

	private RectTransform _rectTransform;

	public RectTransform Content
	{
		get
		{
			return _rectTransform != null ? _rectTransform : _rectTransform = GetComponent<RectTransform>();
		}
	}

	public void Initialize(string listType, List<string> keys, ScrollRect scrollRect, Action<bool> callback)
    {
		// Occlusion must know the scroll rect and content before CheckGrids and the base
		// initialization run.
		_scrollViewOcclusion._scrollRect = scrollRect;
		_scrollViewOcclusion._content = Content;
        _scrollViewOcclusion.CheckGrids();
        // Replaces the ensure-visible array with the component on the shared scroll rect.
        _scrollRectEnsureVisible = new[] { scrollRect.GetComponent<ScrollRectEnsureVisible>() };
        Initialize(listType, keys, callback);
	}

	public void Activate()
	{
		SetStatus(true);
	}

	public void Deactivate()
	{
		SetStatus(false);
	}

	/// <summary>
	/// Fully switches the page: visibility, clicks, raycasts, active state and occlusion updates.
	/// Content is this object's own RectTransform, so the whole page is switched.
	/// </summary>
	private void SetStatus(bool status)
	{
		_canvasGroup.alpha = status ? 1 : 0;
		_canvasGroup.interactable = _canvasGroup.blocksRaycasts = status;
        Content.gameObject.SetActive(status);
        _scrollViewOcclusion.enabled = status;
	}
}
