/*
 * Shakes the attached object around the position it had when Start ran. TriggerShake sets a
 * strength and a step interval. Each frame, Update offsets x by strength/100, and z by the same
 * amount times a random -1, 0 or 1. When a step's interval runs out, the strength flips sign, and
 * it shrinks by one each time it flips back from negative. A strength of 3 therefore runs 3, -3,
 * 2, -2, 1, -1, 0, and then the object is put back at its stored position.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    public Vector3 originalPos;
    public int shakeAmount;
    public float interval;
    public float timer;
    // Use this for initialization
    void Start()
    {
        // The stored position is the centre of every shake, so moving the object after Start will
        // not change where shakes happen.
        originalPos = this.gameObject.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (shakeAmount != 0)
        {
            float x = shakeAmount / 100f;
            // The integer overload of Random.Range excludes its upper bound, so the z factor is
            // -1, 0 or 1.
            this.gameObject.transform.position = new Vector3(originalPos.x + x, originalPos.y, originalPos.z + x * Random.Range(-1, 2));
            if (timer <= 0)
            {
                if (shakeAmount < 0)
                {
                    // Coming from negative, the step both flips the sign and moves one closer to
                    // zero, so -3 becomes 2 and -1 becomes 0.
                    shakeAmount = (shakeAmount + 1) * -1;

                }
                else
                {
                    shakeAmount *= -1;
                }
                if (shakeAmount == 0)
                {
                    // The shake has run down, so the camera goes back to where it was.
                    this.gameObject.transform.position = originalPos;
                }
                timer = interval;
            }
            else
            {
                timer -= Time.deltaTime;
            }
        }

    }

    public void TriggerShake(int size)
    {
        shakeAmount = size;
        // A shake of size n takes 2n steps of 0.5/n seconds each, so it lasts about one second
        // whatever its size. For example, size 5 gives ten steps of 0.1 s.
        interval = (0.5f) / shakeAmount;
        timer = interval;
    }
}
