/*
 * Each frame adds speed times deltaTime times (content width / 2000) to the scroll rect's
 * normalized position. Content 4000 units wide doubles the step, so wider content moves faster in
 * normalized terms.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    [RequireComponent(typeof(ScrollRect))]
    public class UIAutoScroller : MonoBehaviour
    {
        [SerializeField] private Vector2 _speed = Vector2.zero;
        private ScrollRect _scrollRect;
        

        private void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
        }

        private void Update()
        {
            _scrollRect.normalizedPosition += (_scrollRect.content.rect.width / 2000) * _speed * Time.deltaTime;
        }
    }
}
