using UnityEngine;

/// <summary>
/// Singleton that builds its own GameObject on first access when none exists yet, and keeps it
/// across scene loads.
/// </summary>
public class GlobalMonoBehaviour<T> : MonoBehaviour
    where T : GlobalMonoBehaviour<T>
{
    private static T _instance;

    public static void CreateInstance()
    {
        // Touching the getter is enough to force creation; the Equals result is discarded.
        instance.Equals(null);
    }

    public static T instance
    {
        get
        {
            if (object.ReferenceEquals(_instance, null))
            {
                var go = new GameObject(typeof(T).Name);

                _instance = go.AddComponent<T>();
            }

            return _instance;
        }
    }
    
    protected void Awake()
    {
        // A second copy removes only its component, leaving its GameObject in place.
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            Debug.LogError("More than one instance of " + typeof(T).Name);
        }
        else
        {
            _instance = (T)this;
            DontDestroyOnLoad(this);
        }
    }
}

/// <summary>
/// Singleton that never creates itself: instance stays null until an object of this type has run
/// Awake.
/// </summary>
public class SingleMonoBehaviour<T> : MonoBehaviour where T : SingleMonoBehaviour<T> {

	// local instance
	private static T _instance;
	
	public bool surviveOnLoad = true;

	// dynamic getter & setter
	// gets the instance of this object
	public static T instance {
		get {
			return _instance;
		}
	}
	
	//	function to check if this object is a singelton and will only be a singelton if there is
	//	isn't already another object of this type in the scene
	protected void Awake() {
		if(_instance != null && _instance != this) {
			// if there is another script instance of this object in scene the destroy this object
			Destroy(this);
			Debug.LogError("More than one instance of " + typeof(T).Name);
		} else {
			// set this instance as the single instantance at scene since there is neither one nor
			// two elemnet in scene present
			_instance = (T)this;
			
			// do not destroy this gamobject when loading a new scene
			// otherwise just destroy the last single instance in next scene
			if (surviveOnLoad)
				DontDestroyOnLoad(this);
		}
	}
}
