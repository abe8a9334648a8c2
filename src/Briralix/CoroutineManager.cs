/*
 * Gives the app one shared MonoBehaviour for running coroutines, and stops all of them when
 * disposed.
 */
using System;
using UnityEngine;
using Zenject;

namespace Briralix
{
	public class CoroutineManager : MonoBehaviour, IInitializable, IDisposable
	{
		public static CoroutineManager Instance;
		
		public void Initialize()
		{
			Instance = this;
		}

		public void Dispose()
		{
			if (Instance == null)
				return;
			Instance.StopAllCoroutines();
		}
	}
}
