using UnityEngine;

/// <summary>
/// The doors that cover the screen while a scene or the map loads; kept across scenes.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    private static LoadingScreen instance;

    public GameObject doors;

    public static LoadingScreen Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ImmediatelyCloseDoors()
    {
        doors.SetActive(true);
    }

    public void HideLoadingScreen()
    {
        doors.SetActive(false);
    }
}
