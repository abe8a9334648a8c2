// Stand-in for the native share plugin (global NativeShare): each share writes what would be shared to a new folder under
// Application.persistentDataPath/shared/ (the file or image copied, and share.txt with the texts) and is kept in NativeShare.Shared.
// FacebookInstalled / InstagramInstalled say whether those apps are on the device (default true).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NativeShare
{
	public static bool FacebookInstalled = true;
	public static bool InstagramInstalled = true;
	public static readonly List<string> Shared = new List<string>();

	public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app")
	{
		var folder = NewFolder("native");
		if (!string.IsNullOrEmpty(filePath))
		{
			File.Copy(filePath, Path.Combine(folder, Path.GetFileName(filePath)), true);
		}
		File.WriteAllText(Path.Combine(folder, "share.txt"), $"subject: {subject}\nbody: {body}\nurl: {url}\nmime: {mimeType}\nchooser: {(chooser ? chooserText : "")}\n");
	}

	public static bool CanFbShareImage() => FacebookInstalled;
	public static bool CanFbShareVideo() => FacebookInstalled;
	public static bool CanInstagramShareImage() => InstagramInstalled;
	public static bool CanInstagramShareVideo() => InstagramInstalled;

	public static void ShareImageFb(byte[] bytes)
	{
		File.WriteAllBytes(Path.Combine(NewFolder("facebook"), "image.png"), bytes);
	}

	public static void ShareVideoFb(string filePath)
	{
		File.Copy(filePath, Path.Combine(NewFolder("facebook"), Path.GetFileName(filePath)), true);
	}

	public static void ShareInstagramImage(string filePath)
	{
		File.Copy(filePath, Path.Combine(NewFolder("instagram"), Path.GetFileName(filePath)), true);
	}

	public static void ShareInstagramVideo(string filePath)
	{
		File.Copy(filePath, Path.Combine(NewFolder("instagram"), Path.GetFileName(filePath)), true);
	}

	private static string NewFolder(string target)
	{
		var folder = Path.Combine(Application.persistentDataPath, "shared", $"{Shared.Count + 1:0000}_{target}");
		Directory.CreateDirectory(folder);
		Shared.Add(folder);
		return folder;
	}
}
