/*
 * Camera used for video capture. It sets its orthographic size once at start and turns the
 * watermark canvas on or off for recording.
 */
namespace Briralix.Polygon2d
{
    using UnityEngine;

    [RequireComponent(typeof(Camera))]
    public class VideoCamera : MonoBehaviour
    {
        public Camera Camera;
        [SerializeField] private Canvas _watermarkCanvas;
        [SerializeField] private float _videoOrthographicSize = 13f;

        public void SetVideoOrthographicSize(int width, int height, bool watermark)
        {
            _watermarkCanvas.gameObject.SetActive(watermark);
        }

        public void SetDefaultOrthographicSize()
        {
            // Hides the watermark canvas after a recording.
            _watermarkCanvas.gameObject.SetActive(false);
        }

        private void Start()
        {
            Camera.orthographicSize = _videoOrthographicSize;
        }
    }
}
