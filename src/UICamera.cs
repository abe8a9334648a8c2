using UnityEngine;

/// <summary>
/// Вспомогательный класс для утсановки камеры Canvas
/// </summary>
public class UICamera : MonoBehaviour
{
    /// <summary>
    /// This only holds the Canvas camera, assigned in the inspector.
    /// </summary>
    [SerializeField]
    private Camera _camera;

    public Camera Camera
    {
        get { return _camera; }
    }
}
