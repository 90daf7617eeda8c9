/*
 * Gives each subclass T one static Instance. Init reuses a T already placed in a loaded scene or
 * creates a new GameObject with the component, activates it and can reparent it. Awake destroys
 * any later copy, and Destroy removes the current one and clears the reference.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T Instance { get; private set; }

    [Header("Singleton")]
    [SerializeField] protected bool m_isAutoInit;

    public static void Init(Transform parent = null)
    {
        if (Instance == null)
        {
            T[] foundItems = Resources.FindObjectsOfTypeAll<T>();
            // FindObjectsOfTypeAll also returns prefabs and assets, and a valid scene keeps only
            // live scene objects.
            Instance = foundItems != null ? System.Array.Find(foundItems, item => item.gameObject.scene.IsValid()) : null;
        }
        if (Instance == null)
        {
            GameObject newGameObject = new GameObject(typeof(T).Name);
            Instance = newGameObject.AddComponent(typeof(T)) as T;
        }
        if (Instance != null)
        {
            Instance.gameObject.SetActive(true);
            Debug.LogFormat(Instance.gameObject, "{0} initialized".ColorTo("addb00ff"), Instance.gameObject);

            if (parent != null)
            {
                Instance.gameObject.transform.SetParent(parent, false);
            }
        }
    }

    public static void Destroy()
    {
        if (Instance == null || Instance.gameObject == null)
        {
            return;
        }

        // The argument selects the inherited Object.Destroy overload, not this parameterless
        // method.
        Destroy(Instance.gameObject);
        Instance = null;
    }

    void Awake()
    {
        bool hasInstance = Instance != null;
        if (hasInstance && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else if (m_isAutoInit && !hasInstance)
        {
            // Setting Instance first makes Init skip the search and creation, so it only activates
            // and logs this object.
            Instance = this as T;
            Init();
        }

        OnAwake();
	}

	protected virtual void OnAwake()
	{
	}
}
