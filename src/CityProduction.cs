/*
 * Shows the unit a city is producing, with a radial bar filled from the city's remaining
 * production count. Init must supply the city before the bar is drawn. While the city's unit stack
 * is full, the bar blinks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CityProduction : MonoBehaviour
{
    [SerializeField] private SpriteRenderer productionRenderer;
    [SerializeField] private Image progressImage;

    private City city;

    public CityProduction()
    {

    }

    
    public void Init(City city, Sprite productionSprite) {
        productionRenderer.sprite = productionSprite;
        this.city = city;
    }

    // Use this for initialization
    void Start()
    {
        if (progressImage && city != null)
        {
            progressImage.fillAmount = 1f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(progressImage && city != null)
        {
            float unitsRemaining = city.RemainingProductions.AsFloat();
            // Whole remaining units count fully and a partial unit counts half. For example, 2.5
            // remaining out of a spawn amount of 4 gives (3 + 0.25) / 4 = 0.8125.
            float fillValue = ((Mathf.Ceil(unitsRemaining) + (unitsRemaining % 1f) / 2f) / city.Production.SpawnAmount);
            bool full = city.Stack.IsFull();
            // With a full stack, the bar shows for the first 0.7 s of each second and is empty for
            // the rest, so it blinks.
            if (!full || Time.time % 1f < 0.7f)
            {
                progressImage.fillAmount = fillValue;
                progressImage.color = city.Owner.Color;
            }
            else
            {
                progressImage.fillAmount = 0f;
            }
        }
    }
}
