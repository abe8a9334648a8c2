/*
 * Reports network reachability through static helpers. When Zenject initializes it while the
 * device is offline, it polls until the device is reachable and then fires
 * OnInternetConnectedSignal on the SignalBus.
 */
using System.Collections;
using UnityEngine;
using Zenject;
using Briralix;
using Briralix.Polygon2d;

public class InternetManager : IInitializable
{
    private static InternetManager _instance;

    public static InternetManager Instance
    {
        get { return _instance ?? (_instance = new InternetManager()); }
    }

    [Inject] private readonly GlobalCoroutineManager _coroutineManager;
    [Inject] private readonly SignalBus _signalBus;
    private Coroutine _checkInternetStatusCoroutine;

    public void Initialize()
    {
        // Polling starts only when the device is offline and no poll is already running, so
        // repeated Initialize calls do not start a second loop.
        if (!CheckInternetConnection() && _checkInternetStatusCoroutine == null)
        {
            _checkInternetStatusCoroutine = _coroutineManager.StartCoroutine(CheckInternetStatus());
        }
    }

    public static bool CheckInternetConnection()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public static void OpenURL(string url)
    {
        AnalyticsManager.LogOpenUrl(url);
        Application.OpenURL(url);
    }

    /// <summary>
    /// Only local-area reachability counts here, so a mobile-data connection returns false even
    /// though CheckInternetConnection returns true.
    /// </summary>
    public static bool CheckWiFiConnection()
    {
        return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    private IEnumerator CheckInternetStatus()
    {
        var waiter = new WaitForSeconds(5);

        while (!CheckInternetConnection())
        {
            yield return waiter;
        }

        _signalBus.Fire<OnInternetConnectedSignal>();
        // Clearing the handle lets a later Initialize start a new poll.
        _checkInternetStatusCoroutine = null;
    }
}
