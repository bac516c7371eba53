using UnityEngine;
using UnityEngine.UI;
using TrueSync;

/// <summary>
/// Einzelne Kartenansicht im Kartendeckverwaltungsmenü.
/// </summary>
public class CardInfoPopup : MonoBehaviour
{
    /// <summary>
    /// Das Objekt referenziert einen Karteneintrag, der in der Karteninfoansicht angezeigt wird.
    /// </summary>
    public GameObject cardPrefab;

    /// <summary>
    /// Das Objekt referenziert einen anzuzeigenden Karteneintrag.
    /// </summary>
    public GameObject cardContainer;

    /// <summary>
    /// Das Objekt referenziert den Titel der anzuzeigenden Karte.
    /// </summary>
    public Text cardName;

    /// <summary>
    /// Das Objekt referenziert die Anzeigesektion fuer Unterkartenineheiten (road, plane, ship).
    /// </summary>
    public GameObject unitInfoSection;

    /// <summary>
    /// Das Objekt referenziert die standardisierte Anzeigesektion (supply, city) Karte.
    /// </summary>
    public GameObject abilityInfoSection;

    /// <summary>
    /// Das Objekt referenziert die Menge der Goldmuenzen des Spielers. 
    /// </summary>
    public Text softCurrencyAmount;
    public Text description;
    public Text specialEffect;
    public Text abilityDescription;
    public Text abilitySpecialEffect;
    public Text HP;
    public Text Speed;
    public Text ProductionTime;
    public Text GoodAgainst;
    public Text AttackSpeed;
    public Text Amount;
    public Text spawnRate;
    //Upgradebutton
    public Button upgradeBTN;

    //Zeigt die Kosten an
    public Text upgradeCurrencyCostText;

    //Zeigt die Rarität an
    public Text rarityText;
    //Zeigt uns den Typ an    
    public Text typeText;

    public GameObject levelStarContainer;
    public GameObject levelStarPrefab;

    public GameObject processingPanel;
    public RectTransform statsEntryContainer;
    public GameObject unitStatEntryPrefab;

    private Card card;
    private long lastInventoryUpdate;
    private long lastPrivateProfileUpgrade;

    public Animator animatorObject;
    public int waitingForWebServer = 0;
    public bool starTriggered = false;
    public bool hpTriggered = false;
    public bool damageTriggered = false;
    public int upgradeAnimationState = 0;

    //Startmethode
    void Start()
    {
    }

    //Frametick-Methode
    void OnGUI()
    {
        // OnGUI can run several times a frame, so Init only runs again when the inventory
        // timestamp has actually moved past the one already shown.
        if(DataManager.Instance.PlayerInventoryData.LastUpdate > lastInventoryUpdate)
        {
            lastInventoryUpdate = DataManager.Instance.PlayerInventoryData.LastUpdate;
            Init(this.card);
        }

        if(DataManager.Instance.PlayerPrivateAccountData.LastUpdate > lastPrivateProfileUpgrade)
        {
            lastPrivateProfileUpgrade = DataManager.Instance.PlayerPrivateAccountData.LastUpdate;
            softCurrencyAmount.text = DataManager.Instance.PlayerPrivateAccountData.Data.details.privateData.softCurrency + "";
            // Passing true re-enables the upgrade button and refreshes its cost text. Init still
            // sets the button's final state from affordability further down.
            Init(this.card, true);
        }
    }

    /// <summary>
    /// Converts the deterministic fixed-point value to float so that it shares the two-decimal
    /// format, e.g. 0.5 becomes "0.50".
    /// </summary>
    public string FloatToStatString(FP fp)
    {
        float value = (float) fp;
        return FloatToStatString(value);
    }

    public string FloatToStatString(float f)
    {
        return f.ToString("0.00");
    }

    /// <summary>
    /// Die Methode initialisiert sowohl die Darstellung der Karte, als auch das Upgrade der Karte.
    /// </summary>
    /// <param name="card">Die anzuzeigende Karte.</param>
    /// <param name="upgradeEnabled">
    /// Bei true wird der Upgradebutton aktiviert und die Upgradekosten werden angezeigt.
    /// </param>
    public void Init(Card card, bool upgradeEnabled = false)
    {
        //Deaktiviert das gerade ausgewählte Kartenobjekt in der Deckverwaltung.
        MainMenu.instance.deckManagementPanel.SelectedCard.gameObject.SetActive(false);

        if (upgradeEnabled)
        {
            //ausgefuehrt, wenn true uebergeben wurde.
            upgradeBTN.interactable = true;
            // Costs are always looked up for the level the card would reach, CardLevel + 1, not
            // its current level.
            upgradeCurrencyCostText.text = "$" + Mod.Instance.GetUpgradeCostsForCardLevel(card.CardLevel + 1, card.Rarity).Currency;
        }

        // Zero means no baseline is stored yet. Taking the current stamp here keeps OnGUI from
        // running Init again for data that is already displayed.
        if (lastInventoryUpdate == 0)
        {
            lastInventoryUpdate = DataManager.Instance.PlayerInventoryData.LastUpdate;
        }

        if (lastPrivateProfileUpgrade == 0)
        {
            lastPrivateProfileUpgrade = DataManager.Instance.PlayerPrivateAccountData.LastUpdate;
        }

        this.card = card;
        this.cardName.text = card.PopupTitle;
        int cardAmount = DataManager.Instance.PlayerInventoryData.Data.GetInventoryAmount(card.CardTypeID);
        int cardUpgradeAmount = DataManager.Instance.PlayerInventoryData.Data.GetInventoryAmount(card.UpgradeCardID);


        // The previous card visual is removed first, so repeated Init calls do not stack copies in
        // the container.
        Utils.DestroyAllChildren(cardContainer);
        GameObject cardVisualByCardType = GameObject.Instantiate(cardPrefab);
        // Passing false keeps the prefab's local layout relative to the new parent instead of
        // preserving its world position.
        cardVisualByCardType.transform.SetParent(cardContainer.transform, false);
        cardVisualByCardType.GetComponent<CardUIView>().InitUI(card, true, true, true, CardUIView.AmountType.OVERALL, CardUIView.ActionMode.NONE);
        cardVisualByCardType.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);


        //Ruft die Rarity der Karten ab
        rarityText.text = "RZADKOŚĆ: " + Mod.Instance.GetRarityName(card.Rarity);

        //Hier zeigt er uns den Type der Karte an
        typeText.text = "TYP: " + Mod.Instance.GetCategoryFromID(card.GetCategoryID()).name;

        //Wenn die Karte nicht vom Typ Production ist
        //Zeige den StandardPanel
        if (card.GetType() != typeof(Production))
        {
            unitInfoSection.SetActive(false);
            abilityInfoSection.SetActive(true);
            // description and abilityDescription may be left unassigned in the inspector. The
            // special effect fields are written without a check.
            if (abilityDescription != null)
            {
                abilityDescription.text = card.Description;
            }
            // An empty special effect is shown as "-" so the field never appears blank.
            if (card.SpecialEffect == string.Empty)
            {
                abilitySpecialEffect.text = "-";
            }
            else
            {
                this.abilitySpecialEffect.text = card.SpecialEffect;
            }

            if (description != null)
            {
                this.description.text = string.Empty;
            }
            this.specialEffect.text = string.Empty;
        }
        else
        {
            Production production = (Production)card;

            // Hitpoints are rounded up for display, e.g. 12.1 shows as 13.
            HP.text = Mathf.CeilToInt((float)production.Hitpoints) + "";
            Speed.text = FloatToStatString(production.UnitClass.Speed) + " NA SEK";

            spawnRate.text = FloatToStatString(production.SpawnRate) + " NA SEK";

            AttackSpeed.text = FloatToStatString(production.UnitClass.AttackSpeed) + " NA SEK";


            unitInfoSection.SetActive(true);
            abilityInfoSection.SetActive(false);


            // Rebuilds the damage rows at the card's current level, not at the upgrade level.
            SetupDamageStatEntries(production.UnitClass, card.CardLevel);
            Amount.text = production.SpawnAmount + "";
            if (description != null)
            {
                this.description.text = card.Description;
            }
            if (card.SpecialEffect == string.Empty)
            {
                specialEffect.text = "-";
            }
            else
            {
                this.specialEffect.text = card.SpecialEffect;
            }


        }
        //Kann man Karten upgraden dann wird der Upgradebutton angezeigt
        upgradeBTN.gameObject.SetActive(card.CanBeUpgraded());
        //Upgrade Karten Gold Preis wird auf die Variable gesetzt
        UpgradeCostEntry entry = Mod.Instance.GetUpgradeCostsForCardLevel(card.CardLevel + 1, card.Rarity);
        int softCost = entry.Currency;
        int softAmount = DataManager.Instance.PlayerPrivateAccountData.Data.details.privateData.softCurrency;
        // This overrides the interactable value set above. The button is usable only when the
        // player can pay, e.g. a cost of 300 against 250 coins disables it.
        this.upgradeBTN.interactable = softCost <= softAmount;
        softCurrencyAmount.text = DataManager.Instance.PlayerPrivateAccountData.Data.details.privateData.softCurrency + "";

        DrawStarContainer(card.CardLevel);

        //Setzt als Gameobject true
        this.gameObject.SetActive(true);
        // Hides the wait overlay that OnUpgradeButtonClicked shows, once the refreshed data has
        // arrived through OnGUI.
        processingPanel.SetActive(false);
    }

    /// <summary>
    /// Zeichnet die Sterne ein, um zu veranschaulichen. wie viel Level die Karte besitzt.
    /// </summary>
    /// <param name="forLevel"> Entspricht das momentane Level der Karte.</param>
    /// 
    public void DrawStarContainer(int forLevel)
    {
        if (levelStarContainer != null)
        {
            Utils.DestroyAllChildren(levelStarContainer);
            // Every 4 levels switch to the next star icon and restart the count. Level 1 gives
            // icon 0 with 1 star, level 4 gives icon 0 with 4 stars, and level 7 gives icon 1 with
            // 3 stars. Level 0 yields 0 stars. starIconIndex must stay within LevelStarIcons.
            int starIconIndex = ((forLevel - 1) / 4);
            int starCount = ((forLevel - 1) % 4) + 1;
            for (int i = 0; i < starCount; i++)
            {
                GameObject obj = GameObject.Instantiate(levelStarPrefab);
                obj.transform.SetParent(levelStarContainer.transform, false);
                obj.GetComponent<Image>().sprite = Mod.Instance.LevelStarIcons[starIconIndex];
            }
        }
    }

    /// <summary>
    /// Die Methode speichert die Basis-Schadensstatistiken sowohl für Gebäude, als auch einheiten.
    /// </summary>
    /// <param name="unitClass">Spezifiziert die Einheit, die angezeigt werden soll.</param>
    /// <param name="level"> Gibt das Level der Karte, welche durchgesucht werden soll zurück.</param>
    public void SetupDamageStatEntries(UnitClass unitClass, int level)
    {
        //Die Klasse-Objekte werden entfernt.
        Utils.DestroyAllChildren(statsEntryContainer.gameObject);

        //Initialisiert alle Einheitstypen, Standard Values (Bodenkampfeinheiten, Luftkampfeinheiten, Seekampfeinheiten
        foreach (UnitType unitType in Mod.Instance.UnitTypes)
        {
            // Only the first UnitClass of each UnitType is used (see the break), so there is one
            // row per unit type, in UnitTypes order.
            foreach (UnitClass uc in Mod.Instance.UnitClass)
            {
                //Sucht die Einheitenklasse.
                if (uc.UnitType == unitType)
                {
                    //Die Einheitenklasse die gerade durchsucht wird.
                    FP damageToEntry = unitClass.GetDamageModifier(uc.ClassID);
                    damageToEntry *= unitClass.AttackSpeed;
                    damageToEntry *= unitClass.Damage;
                    damageToEntry *= Mod.Instance.GetLevelMultiplier(level);

                    //Erstellen eines neuen Einheitenstatseintrags.
                    GameObject entryObj = GameObject.Instantiate(unitStatEntryPrefab);
                    entryObj.GetComponent<UnitStatEntry>().InitializeDamageStats(uc, (float) damageToEntry);
                    entryObj.GetComponent<RectTransform>().SetParent(statsEntryContainer, false);

                    break;
                }
            }
        }

        //Initialisiert den Gebäudestats
        FP cityDamage = unitClass.CityDamageModifier;
        cityDamage *= unitClass.AttackSpeed;
        cityDamage *= unitClass.Damage;
        cityDamage *= Mod.Instance.GetLevelMultiplier(level);

        //Einheit-definiert
        GameObject entryObject = GameObject.Instantiate(unitStatEntryPrefab);
        entryObject.GetComponent<UnitStatEntry>().InitializeDamageStatsForStructure((float) cityDamage);
        entryObject.GetComponent<RectTransform>().SetParent(statsEntryContainer, false);

    }

    /// <summary>
    /// Die Methode entfernt eine Karte aus dem Inventar.
    /// </summary>
    public void OnSalvageButtonClicked()
    {
        if (card == null)
        {
            return;
        }

        // Upgrade cards themselves cannot be salvaged.
        if (card.IsCraftingUpgradeCard())
        {
            return;
        }

			// Counts copies of the card itself (CardTypeID), not of its upgrade card.
			int upgradeCardsAmount = DataManager.Instance.PlayerInventoryData.Data.GetInventoryAmount(card.CardTypeID);

			if (upgradeCardsAmount <= 0) {
				return;
			}

			GameSparksManager.Instance.RemoveCardFromInventory(card.CardTypeID, 1);
			// The int overload of Random.Range excludes the maximum, so a level 3 card yields 15
			// to 29 upgrade cards. Level 0 yields 0.
			GameSparksManager.Instance.AddCardToInventory(card.UpgradeCardID, UnityEngine.Random.Range(5 * card.CardLevel, 10 * card.CardLevel));



    }

    /// <summary>
    /// Die Methode steigert die Level-Anzahl der Karte.
    /// </summary>
    public void OnUpgradeButtonClicked()
    {
        // The button is disabled before any early return. Only a later Init re-enables it, when
        // the refreshed data shows the player can pay.
        upgradeBTN.interactable = false;
        if (card == null)
        {
            return;
        }

        if (!card.CanBeUpgraded())
        {
            return;
        }

        UpgradeCostEntry entry = Mod.Instance.GetUpgradeCostsForCardLevel(card.CardLevel + 1, card.Rarity);
        int softCost = entry.Currency;
        // This checks against the locally cached balance. The server calls below are issued
        // without waiting for a result.
        if (DataManager.Instance.PlayerPrivateAccountData.Data.details.privateData.softCurrency >= softCost)
        {
            // Stars for the next level are drawn immediately, before the server confirms the
            // upgrade.
            DrawStarContainer(card.CardLevel + 1);
            int xpReward = Mod.Instance.GetUpgradeXPReward(card.CardLevel + 1, card.Rarity);

            GameSparksManager.Instance.RemoveCardFromInventory(card.UpgradeCardID, entry.Tokens);
            GameSparksManager.Instance.UpgradeCardLevel(card.CardTypeID);
            GameSparksManager.Instance.DebitCurrency("soft_currency", softCost);
            GameSparksManager.Instance.AwardXP(xpReward);
            // Stays visible until an account or inventory update triggers Init, which hides it.
            processingPanel.SetActive(true);
        }
        else
        {
            FloatingTip.Create("ZBYT MAŁO ZŁOTA");
        }
    }

    public void OnDisable()
    {
    }

    public void Update()
    {
        // Debug hotkeys, read once a frame, work only in development builds.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        if (Input.GetKey(KeyCode.P) && Input.GetKeyDown(KeyCode.V))
        {
            GameSparksManager.Instance.CreditCurrency("soft_currency", 1000, "debug money");
        }

        if (Input.GetKeyDown(KeyCode.O) && Input.GetKey(KeyCode.Space))
        {
            GameSparksManager.Instance.AddCardToInventory(card.UpgradeCardID, 250);
        }


    }


}
