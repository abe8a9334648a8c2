/*
 * Keeps one persistent MonoBehaviour that relays Unity's sceneLoaded event through the
 * OnSceneLoadedSignal UnityEvent and records in a static flag that the application is quitting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Zenject;

/// <summary>
/// Instance makes and initializes a new object when none is registered, so later calls reuse it.
/// </summary>
public class MonoBehaviourManager : MonoBehaviour, IInitializable
{
    public static bool IsApplicationQuit;
    public UnityEvent OnSceneLoadedSignal = new UnityEvent();
    private static MonoBehaviourManager _instance;

    public static MonoBehaviourManager Instance
    {
        get
        {
            if (_instance == null)
                new GameObject(typeof(MonoBehaviourManager).ToString(),
                    typeof(MonoBehaviourManager)).GetComponent<MonoBehaviourManager>().Initialize();
            return _instance;
        }
    }

    public void Initialize()
    {
        // Only the first component to initialize registers itself, subscribes to sceneLoaded and
        // survives scene loads. Later ones stay unregistered, so the handler is attached once.
        if (_instance == null)
        {
            _instance = this;
            SceneManager.sceneLoaded += OnSceneLoaded;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    void OnApplicationQuit()
    {
        IsApplicationQuit = true;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        // After this Destroy, Unity's null check makes _instance compare equal to null, so reading
        // Instance again would build a new object. IsApplicationQuit is not reset here.
        Destroy(this.gameObject);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        OnSceneLoadedSignal.Invoke();
    }
}
