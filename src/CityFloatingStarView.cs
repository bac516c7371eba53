using UnityEngine;

/// <summary>
/// A star that flies from a captured or lost city to the player's or the opponent's counter.
/// </summary>
public class CityFloatingStarView : MonoBehaviour
{
    public static CityFloatingStarView instance;

    public GameObject starPrefab;
    public Transform playerStarTarget;
    public Transform opponentStarTarget;
    public float flightTime = 1f;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// position is the city's point on the canvas; toPlayer is true when the local player gained it.
    /// </summary>
    public void InitiateStarAnimation(Vector2 position, bool toPlayer)
    {
        GameObject star = starPrefab != null ? Instantiate(starPrefab) : new GameObject("Star");
        star.transform.SetParent(transform, false);
        star.transform.position = position;
        Transform target = toPlayer ? playerStarTarget : opponentStarTarget;
        StartCoroutine(Fly(star, position, target != null ? target.position : (Vector3)position));
    }

    private System.Collections.IEnumerator Fly(GameObject star, Vector3 from, Vector3 to)
    {
        float elapsed = 0;
        while (elapsed < flightTime)
        {
            elapsed += Time.deltaTime;
            star.transform.position = Vector3.Lerp(from, to, elapsed / flightTime);
            yield return null;
        }
        Destroy(star);
    }
}
