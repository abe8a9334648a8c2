/*
 * Starts Firebase once and announces the outcome on the SignalBus as a FirebaseInitializeSignal.
 * Initialize launches InitializeCoroutine only while the dependency status is still its initial
 * UnavailableOther and no check is running; later calls fire the stored result again. The
 * coroutine requests the advertising id for Analytics, waits for the dependency check, and then
 * fires the signal.
 */
using System.Collections;
using Firebase.Analytics;
using Firebase.Extensions;
using UnityEngine;
using Zenject;
using Briralix;
using Briralix.Polygon2d;

public class FirebaseManager : IInitializable
{
    private static FirebaseManager _instance;

    [Inject]
    private readonly CoroutineManager _coroutineManager;

    [Inject]
    private readonly SignalBus _signalBus;

    public static FirebaseManager Instance => _instance ??= new FirebaseManager();

    private static Firebase.DependencyStatus _dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

    public static bool IsComplete = false;

    private static bool _initializing;
    
    public void Initialize()
    {
        // _instance is set here only if no instance was created before.
        _instance ??= this;
        
        if (_dependencyStatus == Firebase.DependencyStatus.UnavailableOther)
        {
            if (!_initializing)
            {
                _initializing = true;
                _coroutineManager.StartCoroutine(InitializeCoroutine());
            }
        }
        else
        {
            _signalBus.Fire(new FirebaseInitializeSignal(_dependencyStatus == Firebase.DependencyStatus.Available));
        }
    }

    private IEnumerator InitializeCoroutine()
    {
        DebugManager.Log("Firebase InitializeCoroutine");

        Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, error) =>
        {
            if (trackingEnabled && !string.IsNullOrEmpty(advertisingId))
            {
                try
                {
                    FirebaseAnalytics.SetUserId(advertisingId);
                }
                catch (System.Exception e)
                {
                    DebugManager.LogException(e);
                }
            }

            DebugManager.Log($"advertisingId {advertisingId} {trackingEnabled} {error}");
        });

        // The continuation only writes the static fields; the signal is fired afterwards from the
        // coroutine, on Unity's main thread.
        var task = Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(t =>
        {
            _initializing = false;
            
            _dependencyStatus = t.Result;

            if (_dependencyStatus != Firebase.DependencyStatus.Available)
            {
                DebugManager.LogError(
                    $"Could not resolve all Firebase dependencies: {_dependencyStatus}");
            }
            else
            {
                IsComplete = true;
            }
        });
        // IsCompleted is also true for a faulted task. The signal carries IsComplete, which stays
        // false unless the status came back Available.
        yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

        _signalBus.Fire(new FirebaseInitializeSignal(IsComplete));
    }
}
