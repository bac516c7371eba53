/*
 * Draws one queued production in front of a city: a semi-transparent icon over its own background,
 * layered by its place in the queue.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityProductionInQue : MonoBehaviour
{
    [SerializeField] private SpriteRenderer productionRenderer;
    [SerializeField] private SpriteRenderer background;
    private City city;

    static Color semiTransparentColor = new Color(1, 1, 1, 0.7f);

    public void Init(City city, Sprite productionSprite, int queueIndex)
    {
        productionRenderer.sprite = productionSprite;
        productionRenderer.material.color = semiTransparentColor;
        // Index 0 uses orders -1 and -2, and index 1 uses -3 and -4. Each icon sits just above its
        // own background, and later entries sit behind earlier ones.
        productionRenderer.sortingOrder = -1 - queueIndex*2;
        background.sortingOrder = -2 - queueIndex * 2;
        this.city = city;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
