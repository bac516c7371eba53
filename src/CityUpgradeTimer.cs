/*
 * Shows a city upgrade's icon with a radial bar whose fill is the city's timer progress for that
 * upgrade, tinted in the owner's colour. Init must supply the city and upgrade; until then the bar
 * is not touched.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityUpgradeTimer : MonoBehaviour
{
    [SerializeField] private SpriteRenderer upgradeRenderer;
    [SerializeField] private Image progressImage;

    private City city;
    private CityUpgrade cityUpgrade;

    public void Init(City city, CityUpgrade upgrade)
    {
        upgradeRenderer.sprite = upgrade.TimerSprite;
        this.city = city;
        this.cityUpgrade = upgrade;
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
        if (progressImage && city != null)
        {
            // The progress comes from the city each frame, so the bar follows the timer without
            // this component storing any time itself.
            progressImage.fillAmount = city.GetUpgradeTimerProgress(cityUpgrade).AsFloat();
            progressImage.color = city.Owner.Color;
        }
    }

    /// <summary>
    /// Exposes the upgrade that Init attached.
    /// </summary>
    public CityUpgrade CityUpgrade
    {
        get { return cityUpgrade; }
    }
}
