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

            bool stillPlaying = true;
            for (int i = 0; i < psArray.Length; i++)
            {
                // Despite its name, stillPlaying is cleared when any system is playing; the object
                // is pooled only when all have stopped.
                if (psArray[i].isPlaying)
                {
                    stillPlaying = false;
                }
            }

            //ready to go back on the shelf!
            if (stillPlaying)
            {
                GameStateManager.instance.PushToPool(poolKey, gameObject);
                // Deactivated right after pooling so this Update stops running while it waits on
                // the shelf.
                gameObject.SetActive(false);
            }
        }
    }
}
