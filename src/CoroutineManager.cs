/*
 * Publishes this MonoBehaviour as the static Instance once Zenject calls Initialize; Dispose does
 * nothing.
 */
using UnityEngine;
using Zenject;

public class CoroutineManager : MonoBehaviour, IInitializable, System.IDisposable
{
    public static CoroutineManager Instance;

    public void Initialize()
    {
        Instance = this;
    }

    public void Dispose()
    {
    }
}
