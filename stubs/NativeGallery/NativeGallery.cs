// Stand-in for the native gallery plugin (global NativeGallery): saving writes the image or copies the video to
// Application.persistentDataPath/gallery/<album>/<file> when permission is Granted. CurrentPermission (default Granted) is what CheckPermission answers;
// RequestAnswer is what the user answers to RequestPermission.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
	public enum Permission
	{
		Denied = 0,
		Granted = 1,
		ShouldAsk = 2
	}

	public static Permission CurrentPermission = Permission.Granted;
	public static Permission RequestAnswer = Permission.Granted;

	public static Permission CheckPermission()
	{
		return CurrentPermission;
	}

	public static Permission RequestPermission()
	{
		if (CurrentPermission == Permission.ShouldAsk)
		{
			CurrentPermission = RequestAnswer;
		}
		return CurrentPermission;
	}

	public static Permission SaveImageToGallery(byte[] mediaBytes, string album, string filename)
	{
		var path = GalleryPath(album, filename);
		if (path != null)
		{
			File.WriteAllBytes(path, mediaBytes);
		}
		return CurrentPermission;
	}

	public static Permission SaveVideoToGallery(string existingMediaPath, string album, string filename)
	{
		var path = GalleryPath(album, filename);
		if (path != null)
		{
			File.Copy(existingMediaPath, path, true);
		}
		return CurrentPermission;
	}

	private static string GalleryPath(string album, string filename)
	{
		if (RequestPermission() != Permission.Granted)
		{
			return null;
		}
		var folder = Path.Combine(Application.persistentDataPath, "gallery", album);
		Directory.CreateDirectory(folder);
		return Path.Combine(folder, filename);
	}
}
