/*
 * Two camera holders: ScreenshotCamera only exposes its Camera, while VideoCamera sets the capture
 * pixel rectangle and watermark visibility for each recording and applies a fixed orthographic
 * size once at Start.
 */
using GameEnums;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ScreenshotCamera : MonoBehaviour
{
	public Camera Camera;
}


[RequireComponent(typeof(Camera))]
public class VideoCamera : MonoBehaviour
{
	public Camera Camera;

	[SerializeField] private Canvas _watermarkCanvas;

	[SerializeField] private float _videoOrthographicSize = 13;

	public void SetVideoOrthographicSize(int width, int height, bool watermark)
	{
		_watermarkCanvas.gameObject.SetActive(watermark);
		// The capture area starts at the bottom-left origin and matches the requested recording
		// width and height exactly.
		Camera.pixelRect = new Rect(0, 0, width, height);
	}

	public void SetDefaultOrthographicSize()
	{
		_watermarkCanvas.gameObject.SetActive(false);
	}

	private void Start()
	{
		Camera.orthographicSize = this._videoOrthographicSize;
	}
}
