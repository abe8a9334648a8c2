// Stand-in for the Unity engine (UnityEngine): ScriptableObject (data assets; Awake and OnEnable run on creation).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = string.Empty;
			Lifecycle.Invoke(so, "Awake");
			Lifecycle.Invoke(so, "OnEnable");
			return so;
		}
	}
}
