/*
 * Tab button for one category: it shows the localized category name, runs the given callback when
 * pressed, and exposes its own RectTransform so a scroller can bring it into view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UICategoryTabButton : UIMainTabButton
{
	[SerializeField]
	private Text _nameText;

	private RectTransform _content;

	public RectTransform Content
	{
		get
		{
			// Caches the RectTransform on first read.
			return _content != null ? _content : _content = GetComponent<RectTransform>();
		}
	}

	public void Initialize(string categoryName, Action callback)
	{
		_nameText.text = LocalizationManager.Instance.GetValue(categoryName);
		SetAction(callback);
	}
}
