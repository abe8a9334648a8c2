/*
 * Holds a static debug switch: SetDebug forces it, isDebugBuild ORs it with the stored build flag,
 * and isManualDebugBuild reports only the forced value.
 */
using UnityEngine;

public static class DebugModeManager {
	private static bool _forceDebug = false;
	private static readonly bool _isDebugBuild;

	public static void SetDebug(bool value) {
		_forceDebug = value;
	}

	public static bool isDebugBuild {
		get { return _forceDebug || _isDebugBuild; }
	}

	public static bool isManualDebugBuild {
		get { return _forceDebug; }
	}
}
