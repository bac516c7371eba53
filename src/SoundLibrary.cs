using UnityEngine;

/// <summary>
/// Sounds shared by the match views.
/// </summary>
public class SoundLibrary : MonoBehaviour
{
    public static SoundLibrary instance;

    public AudioClip constructionSound;

    void Awake()
    {
        instance = this;
    }
}
