/*
 * Abstract ScriptableObject base with the company, product, identifier and version fields that
 * each platform's settings share.
 */
using UnityEngine;

public abstract class IPlatformBuildSettings : ScriptableObject
{
	public string CompanyName;
	public string ProductName;
	public string ApplicationIdentifier;
	public string BundleVersion;

	public int BundleVersionCode;
}
