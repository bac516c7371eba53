/*
 * Returns a finished effect to the game state's pool. Once every particle system on this object
 * and its children has stopped, it pushes the object under poolKey and deactivates it.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemAutoDestroy : MonoBehaviour
{
    private ParticleSystem[] psArray;
    public string poolKey;

    public void Start()
    {
        psArray = GetComponentsInChildren<ParticleSystem>();
    }

    public void Update()
    {
        if (psArray.Length > 0)
        {

            bool allStopped = true;
            for (int i = 0; i < psArray.Length; i++)
            {
                if (psArray[i].isPlaying)
                {
                    allStopped = false;
                }
            }

            //ready to go back on the shelf!
            if (allStopped)
            {
                // Deactivating the object stops its Updates until the pool activates it again.
                GameStateManager.instance.PushToPool(poolKey, gameObject);
                gameObject.SetActive(false);
            }
        }
    }
}
