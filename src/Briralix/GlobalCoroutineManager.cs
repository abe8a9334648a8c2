/*
 * Lazily creates one GameObject kept across scene loads, whose component hosts coroutines for
 * callers that cannot run their own. On quit it stops every coroutine started on it.
 */
using UnityEngine;

namespace Briralix
{
    public class GlobalCoroutineManager : MonoBehaviour
    {
        private static GlobalCoroutineManager _instance;

        public static GlobalCoroutineManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("GlobalCoroutineManager");
                    _instance = go.AddComponent<GlobalCoroutineManager>();
                    DontDestroyOnLoad(go);
                }

                return _instance;
            }
        }

        private void OnApplicationQuit()
        {
            if (_instance == null)
            {
                return;
            }
            StopAllCoroutines();
        }
    }
}
