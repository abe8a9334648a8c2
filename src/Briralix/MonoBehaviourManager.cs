/*
 * Keeps one persistent object that relays Unity's sceneLoaded event to a UnityEvent and records
 * when the application quits. Initialize, called by the container or by the lazy Instance getter,
 * makes the first caller the shared instance.
 */
using Zenject;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Briralix
{
    public class MonoBehaviourManager : MonoBehaviour, IInitializable
    {
        [Inject] private readonly SignalBus _signalBus;

        public static bool IsApplicationQuit;

        private static MonoBehaviourManager _instance;
        public static MonoBehaviourManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                
                // The fallback object is created and initialized here, so later accesses reuse it.
                var instanceGameObject = new GameObject(typeof(MonoBehaviourManager).ToString(), typeof(MonoBehaviourManager));
                instanceGameObject.GetComponent<MonoBehaviourManager>().Initialize();
                return _instance;
            }
        }

        public UnityEvent OnSceneLoadedSignal = new();

        public void Initialize()
        {
            // Only the first instance registers; later ones are left in place but never subscribe
            // or become Instance.
            if (_instance == null)
            {
                _instance = this;
                SceneManager.sceneLoaded += OnSceneLoaded;
                DontDestroyOnLoad(this.gameObject);
            }
        }

        private void OnApplicationQuit()
        {
            IsApplicationQuit = true;
            // Unsubscribes from the static sceneLoaded event while quitting, after setting the
            // static IsApplicationQuit flag.
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Listeners get neither the scene nor the mode, only notice that a scene finished
            // loading.
            OnSceneLoadedSignal.Invoke();
        }
    }
}
