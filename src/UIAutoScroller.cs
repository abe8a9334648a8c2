/*
 * Scrolls the ScrollRect on this object every frame by _speed in normalized units per second,
 * scaled by content width over 2000, so wider content moves faster.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Скроллинг прокруткой
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class UIAutoScroller : MonoBehaviour
{
    private ScrollRect _scrollRect;

    [SerializeField]
    private Vector2 _speed = Vector2.zero;

    private void Awake()
    {
        _scrollRect = GetComponent<ScrollRect>();
    }

    private void Update()
    {
        _scrollRect.normalizedPosition += _scrollRect.content.rect.width / 2000f * _speed * Time.deltaTime;
    }
}
