/*
 * Base class for saved server data sets: each keeps the app version it was saved under and a
 * Timestamp, which NeedUpdate compares with an incoming version.
 */
using System;
using Newtonsoft.Json;
using Briralix;
using UnityEngine;

[System.Serializable]
public abstract class DBModel
{
	[JsonProperty("app_version")]
	public string AppVersion = Application.version;
	[JsonProperty("timestamp")]
	public long Timestamp;

	public abstract void CheckVersion(VersionsModel versions);

	public virtual bool NeedUpdate(long version)
	{
		// Example: Timestamp 5 with version 6 gives true, as does a saved AppVersion that differs
		// from the running Application.version.
		if (DebugModeManager.isDebugBuild || version > Timestamp || Application.version != AppVersion)
			return true;

		return false;
	}

	public virtual bool NeedWaiting()
	{
		return true;
	}

	public virtual void SetTimestamp(DBModel model, long timestamp)
	{
		// The old value is logged from the passed model, or 0 when it is null, before this
		// instance's Timestamp is overwritten.
		Debug.LogFormat("Loaded {0}. Old version: {1}; New version: {2}", GetType().Name, (model != null) ? model.Timestamp : 0, timestamp);
		Timestamp = timestamp;
	}
}
