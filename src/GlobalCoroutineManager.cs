/*
 * Creates one host GameObject with this component the first time Instance is read and marks it
 * DontDestroyOnLoad, so it and its coroutines survive scene loads.
 */
using UnityEngine;

public class GlobalCoroutineManager : MonoBehaviour
{
    private static GlobalCoroutineManager _instance;

    public static GlobalCoroutineManager Instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed host as null, so a new host is
            // made in that case.
            if (_instance == null)
            {
                var gameObject = new GameObject(nameof(GlobalCoroutineManager));
                _instance = gameObject.AddComponent<GlobalCoroutineManager>();
                DontDestroyOnLoad(gameObject);
            }

            return _instance;
        }
    }
}
