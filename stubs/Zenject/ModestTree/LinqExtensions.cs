// Replacement for Zenject (dependency injection): ModestTree's list helpers that the game calls.
using System.Collections.Generic;

namespace ModestTree
{
	public static class LinqExtensions
	{
		public static int IndexOf<T>(this IList<T> list, T item)
		{
			return list.IndexOf(item);
		}
	}
}
