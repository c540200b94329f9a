using UnityEngine;

/// <summary>
/// A MonoBehaviour of which one instance is live: the first that wakes is the Instance.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        if (Instance == null)
            Instance = this as T;
    }
}
