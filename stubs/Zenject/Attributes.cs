// Replacement for Zenject (dependency injection): the [Inject] attributes and the kernel interfaces.
using System;

namespace Zenject
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
	public class InjectAttribute : Attribute
	{
		/// <summary>
		/// Optional is the only setting here, and Zenject's Id and Source settings are absent.
		/// </summary>
		public bool Optional { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
	public class InjectOptionalAttribute : InjectAttribute
	{
		public InjectOptionalAttribute()
		{
			Optional = true;
		}
	}

	public interface IInitializable
	{
		void Initialize();
	}

	public interface ITickable
	{
		void Tick();
	}

	public interface ILateDisposable
	{
		void LateDispose();
	}

	public class ZenjectException : Exception
	{
		public ZenjectException(string message) : base(message)
		{
		}
	}
}
