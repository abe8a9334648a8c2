// Replacement for Zenject (dependency injection): MonoInstaller and ScriptableObjectInstaller, each filling a context's container.
using UnityEngine;

namespace Zenject
{
	public abstract class MonoInstaller : MonoBehaviour
	{
		[Inject] private DiContainer _container;

		protected DiContainer Container
		{
			get { return _container; }
		}

		public abstract void InstallBindings();
	}

	/// <summary>
	/// Empty here; Zenject's MonoInstaller&lt;TDerived&gt; also offers static InstallFromResource
	/// helpers.
	/// </summary>
	public abstract class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived>
	{
	}

	public abstract class ScriptableObjectInstaller : ScriptableObject
	{
		[Inject] private DiContainer _container;

		protected DiContainer Container
		{
			get { return _container; }
		}

		public abstract void InstallBindings();
	}

	public abstract class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller where TDerived : ScriptableObjectInstaller<TDerived>
	{
	}
}
