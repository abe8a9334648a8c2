using UnityEngine;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// A reusable view of a scroll pool: the pool places it by its rect, hands it an item to show
    /// with the column count, and releases it when the item leaves the view.
    /// </summary>
    public interface IPoolRect<T> where T : IPoolItem
    {
        RectTransform GetRectTransform { get; }

        void Activate(T item, int column);

        void Deactivate();
    }
}
