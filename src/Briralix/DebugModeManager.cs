/*
 * Process-wide debug switch that the data models consult; SetDebug forces debug mode on or off.
 */
namespace Briralix
{
	public static class DebugModeManager
	{
		private static bool _forceDebug = false;
		private static bool _forceDisableDebug = false;
		private static readonly bool _isDebugBuild = false;

		public static void SetDebug(bool value)
		{
			_forceDebug = value;
		}

		public static bool isDebugBuild
		{
			get
			{
				// Because && binds tighter than ||, a forced debug flag turns debug on even when
				// the disable flag is set.
				return _forceDebug || _isDebugBuild && !_forceDisableDebug;
			}
		}

		public static bool isManualDebugBuild
		{
			get { return _forceDebug; }
		}
	}
}
