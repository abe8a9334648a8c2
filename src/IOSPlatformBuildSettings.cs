/*
 * Unity asset adding an iOS target OS version string to the shared build settings.
 */
using UnityEngine;

// iOS specific build settings
[CreateAssetMenu(fileName = "IOSPlatformBuildSettings", menuName = "Autobuilder/iOS Build Settings", order = 2)]
public class IOSPlatformBuildSettings : IPlatformBuildSettings
{
	public string TargetOSVersionString;
}
