/*
 * Unity asset holding Android keystore data, an expansion-file flag, a target SDK and a file
 * prefix, on top of the shared build settings.
 */
using UnityEngine;

// Android specific build settings
[CreateAssetMenu(fileName = "GPPlatformBuildSettings", menuName = "Autobuilder/Android Build Settings", order = 1)]
public class GPPlatformBuildSettings : IPlatformBuildSettings
{
	public string KeystoreName;
	public string KeyAliasPass;
	public string KeyAliasName;
	public string KeystorePass;
	public bool UseAPKExpansionFiles = false;

	/// <summary>
	/// The inspector limits this value to 19 through 28.
	/// </summary>
	[Range(19, 28)]
	public byte TargetSdkVersions;
	public string FilePrefix;
}
