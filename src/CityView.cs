/*
 * Keeps a map marker in step with its assigned City every frame. It follows the city's position
 * and redraws the hit-point bar, owner colour, population digits, highlight ring, damage blink and
 * fireworks from the city's current values. Production, queue and upgrade-timer icons are child
 * objects made from prefabs. The view caches the last production, queue length and upgrade list it
 * drew, and it rebuilds or re-initialises those children only when the city's values differ from
 * the cache. Flags on City (hitpointsDirty, cityGotHit, showFireworks) are read here and then
 * reset or counted down by this view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// View representation of a City in the game.
/// </summary>
public class CityView : MonoBehaviour
{
    // ##########################################################################
    // ATTRIBUTES
    // ##########################################################################

    #region Attributes
    [SerializeField]
    private City city;

    [SerializeField]
    private Text nameLabel;

    [SerializeField]
    private CityProduction cityProductionPrefab;

    [SerializeField]
    private CityProductionInQue cityProductionQueuePrefab;

    [SerializeField]
    private SpriteRenderer cityUpgradePrefab;

    [SerializeField] private CityUpgradeTimer cityUpgradeTimerPrefab;

    [SerializeField] private SpriteRenderer damageFXSprite;

    [SerializeField] private GameObject fireworks;
    
    [SerializeField]
    private Image cityBG;

    [SerializeField]
    private Image hpBar;

    [SerializeField]
    private Image hpBarBg;

    [SerializeField]
    private SpriteRenderer highlight;

    [SerializeField] private GameObject cityHP;

    /// <summary>
    /// Digit renderers. Update writes them only when exactly five are assigned: index 0 and 1 take
    /// the ones and tens of the stack cap, and index 2 and 3 take the ones and tens of the unit
    /// count.
    /// </summary>
    [SerializeField] private SpriteRenderer[] populationNumbers;

    [SerializeField]
    private Animator populationAnimator;

    /// <summary>
    /// Single icon for the current production. It is created on first use and re-initialised in
    /// place when the production changes.
    /// </summary>
    private CityProduction productionRenderer;
    /// <summary>
    /// One icon per queued production, kept in queue order so that slot i shows the i-th queued
    /// entry.
    /// </summary>
    private List<CityProductionInQue> productionQueueRenderers;

    private List<SpriteRenderer> upgradeRenderers;

    private List<CityUpgradeTimer> upgradeTimerRenderers;

    /// <summary>
    /// The last production and queue length that were drawn. A difference between these and the
    /// city's values is what triggers a redraw.
    /// </summary>
    private Production production;
    private int productionQueSize;

    //Upgrade visualization

    private List<CityUpgrade> upgrades;

    /// <summary>
    /// -1 means nothing has been seen yet, so the first frame only records the values and fires
    /// neither animator trigger.
    /// </summary>
    int lastMaxStack = -1;
    int lastPopulation = -1;
    /// <summary>
    /// The highlight state last read from the input controller. A change from false to true
    /// restarts the ring at a larger size.
    /// </summary>
    bool highlighted = false;

    private bool initialized = false;
    /// <summary>
    /// Current ring scale, eased toward a target each frame. At 1.05 or below the ring is hidden,
    /// and HighlightPing adds to it so the ring swells briefly.
    /// </summary>
    float highlightMagnitude = 1.0f;
    #endregion

    // ##########################################################################
    // PUBLIC
    // ##########################################################################

    private void Start()
    {
        // Update's helpers index into and append to these lists, so they must exist before the
        // first Update.
        upgradeRenderers = new List<SpriteRenderer> ();
        productionQueueRenderers = new List<CityProductionInQue>();
        upgrades = new List<CityUpgrade>();
        upgradeTimerRenderers = new List<CityUpgradeTimer>();
    }

    void Update()
    {
        // A view without an assigned city draws nothing. MapView assigns the city right after it
        // instantiates the view.
        if (city == null)
        {
            return;
        }

        // Copies the city's position every frame, so a moved city carries its marker with it.
        gameObject.transform.position = city.gameObject.transform.position;

        UpdateProductionVisualization();

        UpdateUpgradeVisualization();

        if (hpBar != null &&  city.Owner != null)
        {
            hpBar.color = city.Owner.Color;
            // The fill is the remaining fraction of hitpoints, so 30 of 120 fills a quarter of the
            // bar.
            hpBar.fillAmount = (city.Hitpoints / city.MaxHitpoints).AsFloat();

            // Scale grows with the square root of max hitpoints over the mod's base city
            // hitpoints, so four times the base gives a target of 2. The Lerp closes 10% of the
            // gap per frame, scaled by Utils.TimeScale.
            Vector3 targetScale = Vector3.one * Mathf.Sqrt((city.MaxHitpoints / Mod.Instance.CityHitPoints).AsFloat());
            targetScale = Vector3.Lerp(hpBar.gameObject.transform.localScale, targetScale, 0.1f * Utils.TimeScale);

            hpBar.gameObject.transform.localScale = targetScale;
            // The background takes the bar's scale so the two stay aligned.
            hpBarBg.gameObject.transform.localScale = targetScale;
        }

        // hitpointsDirty is cleared here, so the HP widget gets new values only after the city
        // marks a change.
        if (cityHP != null && city.hitpointsDirty && city.Owner != null) {
            city.hitpointsDirty = false;
            cityHP.GetComponent<CityHPView>().SetHP((city.Hitpoints / city.MaxHitpoints).AsFloat(), city.Owner.Color);
        }

        if (cityBG) {
            // Multiplying by 1.0f forces float division. With MaxStackSize 20 and a mod cap of 80,
            // the target scale is sqrt(0.25) = 0.5.
            Vector3 targetScale = Vector3.one * Mathf.Sqrt(1.0f * city.MaxStackSize / Mod.Instance.CityStackMaxSize);
            targetScale = Vector3.Lerp(cityBG.gameObject.transform.localScale, targetScale, 0.1f * Utils.TimeScale);
            cityBG.gameObject.transform.localScale = targetScale;
            Player p = city.Owner;
            if (p != null) {
                cityBG.color = p.Color;
            }
        }

        if (populationNumbers != null && populationNumbers.Length == 5) {
            // Split into ones and tens digits; 27 gives ones 7 and tens 2. Values of 100 or more
            // index past ten digit sprites, so counts must stay below 100.
            int maxOnes = city.MaxStackSize % 10;
            int maxTens = Mathf.FloorToInt(city.MaxStackSize / 10.0f);

            int unitOnes = city.NumOfUnits % 10;
            int unitTens = Mathf.FloorToInt(city.NumOfUnits / 10.0f);

            populationNumbers[0].sprite = Mod.Instance.Numbers[maxOnes];
            populationNumbers[1].sprite = Mod.Instance.Numbers[maxTens];

            populationNumbers[2].sprite = Mod.Instance.Numbers[unitOnes];
            populationNumbers[3].sprite = Mod.Instance.Numbers[unitTens];

            // 'full' stays set while the count is at or above the cap, so the animator can hold
            // its full state.
            if (city.NumOfUnits >= city.MaxStackSize)
            {
                populationAnimator.SetBool("full", true);
            } else {
                populationAnimator.SetBool("full", false);
            }

            // Each trigger fires only when the value changed since last frame. The -1 check skips
            // the very first frame.
            if (lastMaxStack != city.MaxStackSize && lastMaxStack != -1) {
                populationAnimator.SetTrigger("increasePopulation");
            }

            if (lastPopulation != city.NumOfUnits && lastPopulation != -1) {
                populationAnimator.SetTrigger("newUnitAdded");
            }
            // Recorded after the checks, so the next frame compares against this frame's values.
            lastMaxStack = city.MaxStackSize;
            lastPopulation = city.NumOfUnits;
        }

        UpdateHighlight();
        UpdateDamageBlinks();
        UpdateCityFireworks();
    }

    /// <summary>
    /// showFireworks is a countdown that loses Time.deltaTime each frame while it is positive. The
    /// fireworks object is toggled only when its active state must change.
    /// </summary>
    private void UpdateCityFireworks() {
        if (city.showFireworks > 0) {
            city.showFireworks -= Time.deltaTime;
            if (!fireworks.activeSelf) {
                fireworks.SetActive(true);
            }
        } else if (fireworks.activeSelf){
            fireworks.SetActive(false);
        }
    }

    private void UpdateDamageBlinks() {
        // One hit starts one blink, because the flag is cleared right after the blink starts.
        if (city.cityGotHit) {
            VisualizeDamageTaken();
            city.cityGotHit = false;
        }
        // A blink fades the red overlay up toward alpha 0.7 at 20% per frame, then down toward 0
        // at 5% per frame.
        if (blinkRemained > 0) {
            if (fadeIn) {
                damageFXSprite.color = Color.Lerp(damageFXSprite.color, new Color(1, 0, 0, 0.7f), 0.2f);
            } else {
                damageFXSprite.color = Color.Lerp(damageFXSprite.color, new Color(1, 0, 0, 0.0f), 0.05f);
            }

            // A Lerp by a fraction only approaches its target, so the turn points are 0.69 and
            // 0.01 rather than the exact ends. Reaching 0.01 completes one blink.
            if (damageFXSprite.color.a >= 0.69f) {
                fadeIn = false;
            } else if (damageFXSprite.color.a <= 0.01f) {
                fadeIn = true;
                blinkRemained--;
            }
        }
    }

    /// <summary>
    /// Direction of the current fade: true while rising toward 0.7.
    /// </summary>
    bool fadeIn = true;

    /// <summary>
    /// Blinks still to play. At zero the damage sprite is left untouched.
    /// </summary>
    int blinkRemained = 0;
    /// <summary>
    /// Restarts from transparent with exactly one blink, so a hit during a running blink restarts
    /// it instead of adding another.
    /// </summary>
    public void VisualizeDamageTaken() {
        fadeIn = true;
        damageFXSprite.color = new Color(1, 0, 0, 0);
        blinkRemained = 1;
    }

    /// <summary>
    /// Sets this city to be either highlighted or not.
    /// </summary>
    /// <param name="highlighted">Whether it is to be highlighted or not.</param>
    public void SetHighlighted(bool highlighted)
    {
        // UpdateHighlight replaces this with the input controller's state every frame. Setting it
        // to that state in advance means no change is detected there, so the ring gets no size
        // boost.
        this.highlighted = highlighted;
    }

    public void HighlightPing() {
        // Adds 0.4 to the ring scale, and UpdateHighlight then eases it back to its target.
        // MapView calls this for cities the local player owns when the map is built.
        highlightMagnitude += 0.4f;
    }

    private void UpdateHighlight()
    {
        bool targetHighlight = InputController.instance.IsHighlighted(city);
        // A newly highlighted city starts its ring at 1.8, so the ring shrinks down into its
        // pulse.
        if (targetHighlight != highlighted)
        {
            if (targetHighlight == true) {
                highlightMagnitude = 1.8f;
            }
            highlighted = targetHighlight;
        }

        // The active target among highlighted cities gets a larger pulse, green if the local
        // player owns it and red otherwise.
        bool ringOfTheHighlighted = highlighted && InputController.instance.IsActiveTarget(city);

        float targetMag;
        Color targetColor;
        if (ringOfTheHighlighted)
        {
            // cos(time*pi) repeats every 2 seconds, so this ring pulses between 1.3 and 1.7.
            targetMag = 1.5f + Mathf.Cos(Time.time * Mathf.PI) * 0.2f;
            if (city.OwnerID == InputController.instance.localPlayerController.player.PlayerID) {
                targetColor = Color.green;
            } else {
                targetColor = Color.red;
            }
        }
        else if (highlighted)
        {
            // The plain highlight pulses between 1.2 and 1.4.
            targetMag = 1.3f + Mathf.Cos(Time.time * Mathf.PI) * 0.1f;
            targetColor = Color.white;
        }
        else
        {
            targetMag = 1.0f;
            targetColor = Color.white;
            // The unhighlighted target is transparent at scale 1, below the 1.05 cutoff, so the
            // ring fades out and is then hidden.
            targetColor.a = 0;
        }

        float ts = Utils.TimeScale;

        if (highlight != null)
        {
            // Closes 5% of the gap per frame. Easing from 1.8 toward 1.0 falls below 1.05 after
            // about 55 frames at time scale 1.
            highlightMagnitude = Mathf.Lerp(highlightMagnitude, targetMag, 0.05f * ts);
            if (highlightMagnitude > 1.05f)
            {
                // Colour moves half the way to the target each frame, scaled by time scale.
                highlight.color = Color.Lerp(highlight.color, new Color(targetColor.r,targetColor.g, targetColor.b, targetColor.a), 0.5f * ts);
                highlight.gameObject.transform.localScale = Vector3.one * highlightMagnitude;
                highlight.gameObject.SetActive(true);
            }
            else
            {
                highlight.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Compares the city's production and queue length with the cached values and changes renderers
    /// only on a difference.
    /// </summary>
    private void UpdateProductionVisualization()
    {
        if (city.Production != production)
        {
            production = city.Production;
            if (production != null)
            {
                if (cityProductionPrefab)
                {
                    if (productionRenderer == null)
                    {
                        // The production icon is created on first use and reused for later
                        // productions.
                        productionRenderer = InitProductionRenderer(production.MapSprite);
                    }
                    else
                    {
                        productionRenderer.Init(city, production.MapSprite);
                    }
                }

                // The unit class's production sound plays on each change to a non-null production.
                GetComponent<AudioSource>().PlayOneShot(production.UnitClass.ProductionSound);
            }
            else
            {
                Destroy(productionRenderer.gameObject);
            }

        }

        // Only the queue's length is compared, so a change of queued entries that keeps the same
        // length is not redrawn.
        if (city.productionQueue.Count != productionQueSize)
        {
            if (city.productionQueue.Count > 0)
            {
                if (cityProductionQueuePrefab)
                {
                   // Copies the queue into an array so its entries can be indexed.
                   Production[] productionQueue =  city.productionQueue.ToArray();
                   // Two passes share i. The first re-initialises existing icons, and the second
                   // creates icons for entries past them. For example, 2 icons and 4 queued
                   // entries give 2 re-inits, then new icons at slots 2 and 3.
                   int i = 0;
                    for (; i < productionQueue.Length; i++)
                    {
                      if ( i < productionQueueRenderers.Count)
                      {
                           productionQueueRenderers[i].Init(city, productionQueue[i].MapSprite, i);
                      }
                      else
                      {
                          break;
                      }
                    }
                    for (; i < productionQueue.Length; i++)
                    {
                        productionQueueRenderers.Add(InitProductionQueueRenderer(productionQueue[i].MapSprite, i));
                    }

                   // i now equals the queue length.
                   productionQueSize = i;

                  // Icons left over from a longer queue are destroyed. RemoveAt(i) shifts the rest
                  // down, so i stays fixed until the list is trimmed.
                  while (i < productionQueueRenderers.Count)
                  {
                      Destroy(productionQueueRenderers[i].gameObject);
                      productionQueueRenderers.RemoveAt(i);
                  }
                }
            }
            else
            {
                // With an empty queue, every icon is destroyed and a fresh list replaces the old
                // one.
                foreach (CityProductionInQue q in productionQueueRenderers)
                {
                    Destroy(q.gameObject);
                }
                productionQueSize = 0;

                productionQueueRenderers = new List<CityProductionInQue>();
            }
        }
    }

    /// <summary>
    /// Keeps the cached upgrade list as a matching prefix of the city's applied upgrades, then adds
    /// sound and timer icons for any new entries at the end.
    /// </summary>
    private void UpdateUpgradeVisualization()
    {
        List<CityUpgradeEntry> currentAppliedUpgrades = city.Upgrades;

        // Drops cached entries that no longer match the city's entry at the same index. i advances
        // only on a match, because RemoveAt shifts the next entry into place. Cache [A,B,C]
        // against city [A,C] keeps A, drops B, then keeps C.
        for (int i = 0; i < upgrades.Count; ) {
            if (currentAppliedUpgrades.Count <= i || currentAppliedUpgrades[i].upgrade != upgrades[i]) {
                upgrades.RemoveAt(i);
            } else {
                i++;
            }
        }

        // Every city entry past the cache length is new. It is cached with a construction sound
        // and gets a timer icon at its index.
        if (upgrades.Count < currentAppliedUpgrades.Count) {
            for (int i = upgrades.Count; i < currentAppliedUpgrades.Count; i++) {
                AddUpgradeVisualization(currentAppliedUpgrades[i].upgrade);
                upgradeTimerRenderers.Add(InitUpgradeTimerRenderer(currentAppliedUpgrades[i].upgrade, i));
            }
        }

        // Timers are matched to upgrades by index. A timer with a different card type is
        // re-initialised, and timers past the city's list are destroyed, with i stepped back
        // because RemoveAt shifts the next timer down.
        for (int i = 0; i < upgradeTimerRenderers.Count; i++) {
            if (i < currentAppliedUpgrades.Count) {
                if (currentAppliedUpgrades[i].upgrade.CardTypeID != upgradeTimerRenderers[i].CityUpgrade.CardTypeID) {
                    upgradeTimerRenderers[i].Init(city, currentAppliedUpgrades[i].upgrade);
                }
            } else {
                Destroy(upgradeTimerRenderers[i].gameObject);
                upgradeTimerRenderers.RemoveAt(i);
                i--;
            }
            
        }
    }

    /// <summary>
    /// Plays the construction sound once for each upgrade added to the cache.
    /// </summary>
    private void AddUpgradeVisualization(CityUpgrade upgrade)
    {
        upgrades.Add(upgrade);

        GetComponent<AudioSource>().PlayOneShot(SoundLibrary.instance.constructionSound);
    }

    #region Getter/Setter

    /// <summary>
    /// Set by MapView right after the view is created. Update draws nothing while it is null.
    /// </summary>
    public City AssignedCity {
        get { return city; }
        set { city = value; }
    }

    #endregion

    // ##########################################################################
    // PRIVATE
    // ##########################################################################

    private CityProduction InitProductionRenderer(Sprite mapSprite)
    {
        // The icon is parented to this view, raised 1.25 above its prefab height, and moved
        // forward in z by a third of its x scale.
        CityProduction productionRenderer = Instantiate(cityProductionPrefab);
        productionRenderer.Init(city, mapSprite);
        productionRenderer.gameObject.transform.SetParent(gameObject.transform);
        productionRenderer.gameObject.transform.position = new Vector3(transform.position.x, productionRenderer.gameObject.transform.position.y + 1.25f, transform.position.z + productionRenderer.gameObject.transform.localScale.x / 3);

        return productionRenderer;

       
    }

    private CityProductionInQue InitProductionQueueRenderer(Sprite mapSprite, int queueIndex)
    {
        CityProductionInQue productionQueueRenderer = Instantiate(cityProductionQueuePrefab);
        productionQueueRenderer.Init(city, mapSprite, queueIndex);
        productionQueueRenderer.gameObject.transform.SetParent(gameObject.transform);
        // Queue icons sit 0.15 apart to the right: index 0 at x + 0.15, index 2 at x + 0.45.
        productionQueueRenderer.gameObject.transform.position = new Vector3(transform.position.x + (queueIndex + 1) * 0.15f, productionQueueRenderer.gameObject.transform.position.y + 1.25f, transform.position.z + productionQueueRenderer.gameObject.transform.localScale.x / 3);

        return productionQueueRenderer;
    }

    private SpriteRenderer InitUpgradeRenderer(Sprite mapSprite)
    {
        SpriteRenderer upgradeRenderer = null;
        if (cityUpgradePrefab) {
            upgradeRenderer = Instantiate(cityUpgradePrefab);
            upgradeRenderer.sprite = mapSprite;
            upgradeRenderer.gameObject.transform.SetParent(gameObject.transform);
            upgradeRenderer.gameObject.transform.position = new Vector3(transform.position.x, upgradeRenderer.gameObject.transform.position.y, transform.position.z);

            return upgradeRenderer;
        }

        return null;
    }
    private CityUpgradeTimer InitUpgradeTimerRenderer(CityUpgrade upgrade, int queueIndex)
    {
        CityUpgradeTimer   upgradeTimerRenderer = Instantiate(cityUpgradeTimerPrefab);
        upgradeTimerRenderer.Init(city, upgrade);
        upgradeTimerRenderer.gameObject.transform.SetParent(gameObject.transform);
        // Timers stack downward from 1.0 above the prefab height, 0.5 per index, and 0.2 left of
        // the city: index 0 sits at +1.0 and index 2 at 0.0.
        upgradeTimerRenderer.gameObject.transform.position = new Vector3(transform.position.x - 0.2f, upgradeTimerRenderer.gameObject.transform.position.y + 1.0f - queueIndex * 0.5f, transform.position.z);

        return upgradeTimerRenderer;
    }
}
