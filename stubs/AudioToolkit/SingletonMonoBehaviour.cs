// Stand-in for Audio Toolkit's SingletonMonoBehaviour<T>: the first instance in the scene is the
// singleton; if there is none, one is made on first use.
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour, ISingletonMonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null) _instance = FindObjectOfType<T>();
            if (_instance == null)
            {
                var go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<T>();
            }
            return _instance;
        }
    }

    public bool isSingletonObject { get { return _instance == this; } }

    void Awake()
    {
        if (_instance == null) _instance = this as T;
    }
}
