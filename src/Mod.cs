/*
 * Holds the game's design data, set in the Unity inspector, on one component derived from
 * TrueSyncBehaviour and reached through the static Instance. That data covers unit types and
 * classes, card lists, level steps, rewards, upgrade costs, sprites and tuning factors. Awake
 * makes the first Mod the singleton and destroys any later copy, so every lookup goes through that
 * one object. Lookups either scan the serialized lists or fill private dictionaries on first use,
 * and most of those dictionaries are never refilled afterward. Card getters drop cards whose
 * IsEnabled is false; GetCardByID, the per-rarity card lists and InitialCardInventory all build on
 * those filtered views. Player progress comes from victory points through GetCurrentLevel, which
 * GetNextLevel, GetLevelProgress and GetNextLevelRequirement reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TrueSync;

/// <summary>
/// Class that stores all necessary game data (previously InGameDataManager)
/// 
/// Grouped in globally accessible Singleton named Mod, and kept across all scenes
/// </summary>

public class Mod : TrueSyncBehaviour
{
    /// <summary>
    /// Set by the first Awake to run. Until then Instance returns null, so any code that reads
    /// Mod.Instance before that point gets null.
    /// </summary>
    private static Mod instance = null;

    public GameObject dummySegmentIndicator;

    /// <summary>
    /// Read only by the Awake of the instance that becomes the singleton, where it deletes the
    /// saved deck of the stored user.
    /// </summary>
    [Tooltip("clear local cache")]
    [SerializeField] bool clearCache;

    /// <summary>
    /// CheckModVersion compares this value with the version held in DataManager's mod data.
    /// </summary>
    [Tooltip("Client Version ID")]
    [SerializeField] int versionID;

    [Tooltip("General speed factor for all units")]
    [SerializeField] FP speedFactor;

    [Tooltip("General Damage factor for all units")]
    [SerializeField] FP damageFactor;

    [Tooltip("when set AI will not do anything.")]
    [SerializeField] bool stopAI;

    [Tooltip("Please assign a configuration for star collection.")]
    [SerializeField] StarCollectionConfig starCollectionConfig;

    /// <summary>
    /// GetUnitType and GetUnitClass scan these two lists in order and return the first entry whose
    /// ID matches.
    /// </summary>
    [SerializeField] List<UnitType> unitTypes;
    [SerializeField] List<UnitClass> unitClasses;
    /// <summary>
    /// The five card lists are read through the *Cards properties. Those properties drop disabled
    /// cards and build a new list on every access.
    /// </summary>
    [SerializeField] List<Production> productionCards;
    [SerializeField] List<CityUpgrade> cityUpgradeCards;
    [SerializeField] List<RoadUpgrade> roadUpgradeCards;
    [SerializeField] List<SpecialAttack> specialAttackCards;
    [SerializeField] List<SpecialCommand> specialCommandCards;

    [SerializeField] int cityStackMaxSize;
    [SerializeField] int frontLineStackMaxSize;

    [Tooltip("enable to draw indicators")]
    [SerializeField] bool drawIndicators;

    [SerializeField] FP segmentLength;
    [SerializeField] FP cityRadius;
    [SerializeField] FP cityOuterRadius;

    [Tooltip("City HP regeneration (without upgrades)")]
    [SerializeField] FP baseRegenerationRate;

    [Tooltip("default city hit points")]
    [SerializeField] FP cityHitPoints;

    [Tooltip("Maximum Action Points during a match")]
    [SerializeField] FP maximumActionPoint;

    [Tooltip("Player action point regeneration")]
    [SerializeField] FP actionPointRegenerationRate;

    [Tooltip("Scale all damage values to speed up / slow down battles")]
    [SerializeField] FP globalDamageModifier;

    [Tooltip("Scale damage done to cities by all units")]
    [SerializeField] FP cityDamageModifier;

    [Tooltip("This lists contains ids of the cards in initial inventory")]
    [SerializeField] List<int> initialCardInventory;

    /// <summary>
    /// GetForcedGifts hands these out in order. The number of cards the player owns beyond the
    /// initial inventory shows how many have already been given.
    /// </summary>
    [Tooltip("This lists contains first N gifts that a player will receive")]
    [SerializeField] List<int> firstNGiftCards;

    [Tooltip("This lists contains icons for each card level")]
    [SerializeField] List<CardLevelIconEntry> cardLevelIcons;

    [Tooltip("star slot empty star")]
    [SerializeField] Sprite emptyStar;

    [Tooltip("0=common, 1=rare, 2=legendary")]
    [SerializeField] List<CardRarityEntry> cardRarities;

    [Tooltip("Contains supported card packs")]
    [SerializeField] List<CardPack> cardPacks;

    [Tooltip("background sprite for upgrade cards")]
    [SerializeField] Sprite upgradeCardBG;

    [Tooltip("background sprite for upgrade cards")]
    [SerializeField] Sprite normalCardBackEffect;

    [Tooltip("background sprite for upgrade cards")]
    [SerializeField] Sprite upgradeCardBackEffect;

    [Tooltip("Fliped over card image..")]
    [SerializeField] Sprite cardBackSprite;

    [Tooltip("The ID list of arena maps supported by this mod")]
    [SerializeField] int[] mapIDs;

    /// <summary>
    /// Pairs a map ID with a games-played count. Here it is only stored and exposed through
    /// NewPlayerMapIDs.
    /// </summary>
    [Serializable]
    public struct NewPlayerMapInfo{
        public int mapID;
        public int maxGamesPlayed;
    }

    [Tooltip("The ID list of arena maps and min number of games required to play them")]
    [SerializeField] NewPlayerMapInfo[] newPlayerMapIDs;

    /// <summary>
    /// Each entry is the extra victory points for one level step, not a running total. Thresholds
    /// are prefix sums, so [10, 20, 30] gives thresholds 10, 30 and 60 and a top level of 4.
    /// </summary>
    [Tooltip("player level victory point requirement in terms of victory points")]
    [SerializeField] List<int> levelRequirements;

    [Tooltip("how many cards are necessary for next level of a card.")]
    [SerializeField] List<int> cardLevelUpgradeCardCounts;

    [Tooltip("cash/token requirements to upgrade a card to the next level.")]
    [SerializeField] List<UpgradeCost> upgradeCosts;

    [Tooltip("List of single player maps, from easy to hard")]
    [SerializeField] List<int> singlePlayerMaps;

    [Tooltip("List of ai names")]
    [SerializeField] List<string> aiNameList;

    [Tooltip("stars sprites for each tier")]
    [SerializeField] List<Sprite> levelStarIcons;

    [Tooltip("match rewards")]
    [SerializeField] List<MatchRewards> matchRewards;

    [Tooltip("upgrade xp rewards")]
    [SerializeField] List<UpgradeRewards> upgradeRewards;

    [Tooltip("stars sprites for each tier")]
    [SerializeField] List<LevelGift> levelGifts;

    [Tooltip("level sprites for each unit level")]
    [SerializeField] List<Sprite> unitLevelIcons;

    [Tooltip("0=upgrade card, 1=producion, 2=building, 3=special attack, 4=command")]
    [SerializeField] List<CardCategory> cardCategories;

    [Tooltip("0=building, 1=producion, 2=special")]
    [SerializeField] List<Sprite> cardBackgrounds;

    [SerializeField] Sprite[] numbers;

    /// <summary>
    /// Lookup tables filled from the serialized lists on first use and then kept. Edits to those
    /// lists after the first call are not seen. The level icon table is the only one filled again,
    /// and only while it is empty.
    /// </summary>
    private Dictionary<int, CardPack> cardPackCache;
    /// <summary>
    /// Keyed by (pack ID, rarity). Tuple compares by value, so a newly built tuple finds its entry.
    /// </summary>
    private Dictionary<Tuple<int, Card.CardRarity>, double> cardRarityCache = null;
    private Dictionary<Tuple<int, Card.CardRarity>, double> tokenRarityCache = null;

    private Dictionary<int, CardCategory> cardCategoryCache = null;
    private Dictionary<int, Sprite> levelIconsCache = null;
    private Dictionary<Card.CardRarity, CardRarityEntry> rarityCache = null;

    /// <summary>
    /// Hold enabled cards grouped by rarity. The card table leaves out crafting upgrade cards, and
    /// the token table holds only those.
    /// </summary>
    private Dictionary<Card.CardRarity, List<Card>> cardsByRarityCache = null;
    private Dictionary<Card.CardRarity, List<Card>> tokensByRarityCache = null;

    public FP SpeedFactor { get { return speedFactor; } }
    public FP DamageFactor { get { return damageFactor; } }
    public bool StopAI { get { return stopAI; } }
    public StarCollectionConfig StarCollectionConfiguration { get { return starCollectionConfig; } }
    public bool DrawIndicators { get { return drawIndicators; } }

    public Sprite EmptyStar { get { return emptyStar; } }
    public Sprite UpgradeCardBG { get { return upgradeCardBG; } }
    public Sprite CardBackSprite { get { return cardBackSprite; } }

    public List<Sprite> LevelStarIcons { get { return levelStarIcons; } }

    public List<LevelGift> LevelGifts { get { return levelGifts; } }

    public List<Sprite> UnitLevelIcons { get { return unitLevelIcons; } }

    public Sprite[] Numbers { get { return numbers; } }

    //Returns the cards player should receive but does not have
    // if it is the player's very first login, then returns first N cards (where N is the defined number above)
    public List<int> GetForcedGifts()
    {
        //if in single player mode, don't give player first deck since it will mess up the experience
        List<int> forcedGifts = new List<int>();
        if (DebugController.Instance.IsSinglePlayerDebugMode()) return forcedGifts;

        // Counts the gifts still owed. With 5 gifts, 3 initial cards and 5 owned cards, 2 gifts
        // have been given, so remaining is 3 and gifts 2 to 4 are returned.
        int remainingGiftCount = this.firstNGiftCards.Count - (DataManager.Instance.PlayerInventoryData.Data.cards.Length - this.initialCardInventory.Count);
        // Starts after the gifts already given. If the player owns more cards than the initial
        // inventory plus all gifts, remaining is negative, the start index lies past the end, and
        // the list stays empty.
        for (int i = firstNGiftCards.Count - remainingGiftCount; i < firstNGiftCards.Count; ++i)
            forcedGifts.Add(this.firstNGiftCards[i]);

        return forcedGifts;
    }

    //Check if local mod version is up to date with the latest mod data;
    public void CheckModVersion()
    {
        // Submits only when the stored mod version is lower than this instance's VersionID. An
        // equal or higher stored version does nothing.
        if (DataManager.Instance.ModData.Data.mod.versionID < Instance.VersionID)
            GameSparksManager.Instance.SumbitNewModVersion();
    }

    public int VersionID { get { return versionID; } }
    public List<UnitType> UnitTypes { get { return unitTypes; } }
    public List<UnitClass> UnitClass { get { return unitClasses; } }

    public UnitType GetUnitType(int typeID)
    {
        // Returns the first unit type with this ID, or null when none matches.
        foreach (UnitType ut in unitTypes)
            if (ut.TypeID == typeID)
                return ut;

        return null;
    }

    /// <summary>
    /// Adds up the steps until one is not passed. With [10, 20, 30] and 25 points, step 0 gives 10
    /// &lt; 25 and level 2; step 1 gives 30, which is not below 25, so the result is 2. An empty
    /// list always gives level 1.
    /// </summary>
    public int GetCurrentLevel(int victoryPoints)
    {
        int playerCurrentLevel = 1;
        int levelThreshold = 0;
        for (int j = 0; j < levelRequirements.Count; ++j)
        {
            levelThreshold = levelThreshold + levelRequirements[j];
            // The comparison is strict, so a player with exactly 10 points is still level 1.
            if (levelThreshold < victoryPoints)
            {
                playerCurrentLevel++;
            }
            else
            {
                break;
            }
        }
        return playerCurrentLevel;
    }

    public CardPack GetCardPack(int id)
    {
        // Dictionary.Add throws on a repeated key, so packID must be unique across cardPacks.
        if (cardPackCache == null)
        {
            cardPackCache = new Dictionary<int, CardPack>();
            for (int i = 0; i < cardPacks.Count; ++i)
                cardPackCache.Add(cardPacks[i].packID, cardPacks[i]);
        }

        if (cardPackCache.ContainsKey(id))
            return cardPackCache[id];
        else
            return null;
    }

    public List<CardPack> CardPacks { get { return cardPacks; } }

    public double GetCardRarityInPack(Tuple<int, Card.CardRarity> packAndCardTuple)
    {
        if (cardRarityCache == null)
        {
            cardRarityCache = new Dictionary<Tuple<int, Card.CardRarity>, double>();
            // Each pack's cardContent may list a rarity only once; a repeated (pack, rarity) pair
            // makes Add throw while the table is being filled.
            cardPacks.ForEach(cp => cp.cardContent.ForEach(cr => cardRarityCache.Add(new Tuple<int, Card.CardRarity>(cp.packID, cr.rarity), cr.percentage)));
        }
        if (cardRarityCache.ContainsKey(packAndCardTuple))
            return cardRarityCache[packAndCardTuple];
        // -1 marks a pack/rarity pair with no entry, which keeps it apart from a real 0 percent.
        return -1d;
    }
    public double GetTokenRarityInPack(Tuple<int, Card.CardRarity> packAndTokenTuple)
    {
        if (tokenRarityCache == null)
        {
            tokenRarityCache = new Dictionary<Tuple<int, Card.CardRarity>, double>();
            // Built from tokenContent rather than cardContent, with the same (pack ID, rarity) key
            // and the same rule that pairs must not repeat.
            cardPacks.ForEach(cp => cp.tokenContent.ForEach(tr => tokenRarityCache.Add(new Tuple<int, Card.CardRarity>(cp.packID, tr.rarity), tr.percentage)));
        }
        if (tokenRarityCache.ContainsKey(packAndTokenTuple))
            return tokenRarityCache[packAndTokenTuple];
        return -1d;
    }

    public CardCategory GetCategoryFromID(int id)
    {   
        if (cardCategoryCache == null)
        {
            cardCategoryCache = new Dictionary<int, CardCategory>();
            // A repeated category id makes Add throw while the table is being filled.
            foreach (CardCategory cc in cardCategories)
                cardCategoryCache.Add(cc.id, cc);
        }

        if (cardCategoryCache.ContainsKey(id))
            return cardCategoryCache[id];

        return null;
    }

    public string RandomAIName()
    {
        // Falls back to a fixed name, so the method never indexes into an empty list.
        if (this.aiNameList.Count == 0)
            return "Seargent Enpeacee"; // The loneliest army soldier.

        // The int overload of Random.Range excludes its upper bound, so any index from 0 to
        // Count-1 can be picked.
        int randomIndex = UnityEngine.Random.Range(0, aiNameList.Count);
        return this.aiNameList[randomIndex];
    }

    public int GetNextLevel(int victoryPoints)
    {
        int currentLevel = GetCurrentLevel(victoryPoints);
        // Clamps at the top level, Count+1. With [10, 20, 30] and 70 points the current level is
        // 4, so the next level is also 4.
        return levelRequirements.Count + 1 == currentLevel ? currentLevel : currentLevel + 1;
    }

    /// <summary>
    /// Returns points earned into the current level and the size of the current step. With [10, 20,
    /// 30] and 25 points, the current level 2 has threshold 10 and the next level 3 has threshold
    /// 30, giving [15, 20]. At the top level both thresholds are equal, so the second value is 0.
    /// </summary>
    public float[] GetLevelProgress(int victoryPoints)
    {
        int currentLevel = GetCurrentLevel(victoryPoints);
        int nextLevel = GetNextLevel(victoryPoints);

        float currentLevelTreshold = 0;
        for (int i = 0; i < currentLevel - 1; ++i)
        {
            currentLevelTreshold += levelRequirements[i];
        }

        float nextLevelThreshold = 0;
        for (int i = 0; i < nextLevel - 1; ++i)
        {
            nextLevelThreshold += levelRequirements[i];
        }

        float deltaLevelAmount = nextLevelThreshold - currentLevelTreshold;
        float current = victoryPoints - currentLevelTreshold;

        float[] progress = new float[2];
        progress[0] = current;
        progress[1] = deltaLevelAmount;
        return progress;
    }

    public int GetNextLevelRequirement(int victoryPoints)
    {
        int nextLevel = GetNextLevel(victoryPoints);

        if (nextLevel == 1)
        {
            return 0;
        }

        // The step that leads into nextLevel is stored at index nextLevel-2. For 25 points
        // nextLevel is 3, so this returns 20. nextLevel is 1 only when levelRequirements is empty.
        return levelRequirements[nextLevel - 2];
    }

    public UpgradeCostEntry GetUpgradeCostsForCardLevel(int level, Card.CardRarity rarity)
    {
        // Finds the first cost table for the rarity, then its entry for the level. If either is
        // missing, a new UpgradeCostEntry with default values is returned instead of null.
        UpgradeCost uc = upgradeCosts.Find(e => e.rarity == rarity);
        if (uc != null)
        {
            UpgradeCostEntry ucEntry = uc.entries.Find(e => e.Level == level);
            if (ucEntry != null)
            {
                return  ucEntry;
            }
        }
        return new UpgradeCostEntry();
    }

    public MatchRewards GetMatchRewards(ELORating.MatchResult result)
    {
        // A result with no configured reward gets a new MatchRewards with 0 soft currency and 0
        // xp, so callers never receive null.
        MatchRewards mr = matchRewards.Find(e => e.result == result);
        if (mr == null)
        {
            mr = new MatchRewards();
            mr.softCurrency = 0;
            mr.xp = 0;
        }
        return mr;
    }

    public int GetUpgradeXPReward(int newCardLevel, Card.CardRarity rarity)
    {
        // Uses the first reward table for the rarity and returns the xp of its first entry for
        // newCardLevel. Returns 0 when either is missing.
        UpgradeRewards ur = upgradeRewards.Find(e => e.rarity == rarity);
        if (ur != null)
        {
            foreach (UpgradeRewardsEntry e in ur.entries)
            {
                if (e.level == newCardLevel)
                    return e.xpAmount;
            }
        }
        return 0;
    }

    public Sprite GetIconForLevel(int level)
    {
        if (levelIconsCache == null)
            levelIconsCache = new Dictionary<int, Sprite>();

        // Filled whenever the table is empty, so an empty cardLevelIcons list is scanned again on
        // every call. A repeated level makes Add throw.
        if (levelIconsCache.Count == 0)
            for (int i = 0; i < cardLevelIcons.Count; ++i)
                levelIconsCache.Add(cardLevelIcons[i].level, cardLevelIcons[i].icon);

        if (levelIconsCache.ContainsKey(level))
            return levelIconsCache[level];
        return null;
    }

    public string GetRarityName(Card.CardRarity rarity)
    {
        switch (rarity)
        {
            case Card.CardRarity.COMMON:
                return "ZWYKŁA";
            case Card.CardRarity.RARE:
                return "SPECJALNA";
            case Card.CardRarity.LEGENDARY:
                return "LEGENDARNA";
        }
        // Any rarity without its own case gets the same label as COMMON.
        return "ZWYKŁA";
    }

    public Sprite GetCardBackgroundForType(Card c)
    {
        // Compares exact runtime types, so a subclass of these card types falls through to the
        // default background. cardBackgrounds needs at least three entries.
        if (c.GetType() == typeof(CityUpgrade) || c.GetType() == typeof(RoadUpgrade))
            return cardBackgrounds[0];
        if (c.GetType() == typeof(Production))
            return cardBackgrounds[1];
        if (c.GetType() == typeof(SpecialAttack) || c.GetType() == typeof(SpecialCommand))
            return cardBackgrounds[2];
        return cardBackgrounds[0];
    }

    public Sprite GetAPSpriteForRarity(Card.CardRarity rarity)
    {
        // Each of the rarity sprite and name getters calls initRarityCache first, then returns
        // null or an empty string when the rarity has no CardRarityEntry.
        initRarityCache();
        if (rarityCache.ContainsKey(rarity))
            return rarityCache[rarity].apSprite;
        return null;
    }

    public Sprite GetCardBackImage(Card.CardRarity rarity, bool isUpgrade)
    {
        initRarityCache();
        if (rarityCache.ContainsKey(rarity))
        {
            if (isUpgrade)
                return rarityCache[rarity].upgradeBackImage;
            else
                return rarityCache[rarity].backImage;
        }
        return null;
    }

    public Sprite GetCardBackEffect(bool isUpgrade)
    {
        if (isUpgrade)
            return upgradeCardBackEffect;
        else
            return normalCardBackEffect;
    }

    public Sprite GetSpriteForRarity(Card.CardRarity rarity, bool isUpgrade)
    {
        initRarityCache();
        if (rarityCache.ContainsKey(rarity))
        {
            if (isUpgrade)
                return rarityCache[rarity].upgradeSprite;
            else
                return rarityCache[rarity].sprite;
        }
        return null;
    }

    public string GetNameForRarity(Card.CardRarity rarity)
    {
        initRarityCache();
        if (rarityCache.ContainsKey(rarity))
        {
            return rarityCache[rarity].name;
        }
        return string.Empty;
    }

    public void initRarityCache()
    {
        if(rarityCache == null)
        {
            rarityCache = new Dictionary<Card.CardRarity, CardRarityEntry>();
            for (int i = 0; i < cardRarities.Count; ++i)
                rarityCache.Add(cardRarities[i].rarity, cardRarities[i]);
        }
    }

    public FP GetLevelMultiplier(int level) {
        // Levels below 1 return 1 instead of passing a zero or negative exponent to Utils.Power.
        if (level < 1)
            return 1;

        return Utils.Power(1.1, level - 1);
    }
    
    public UnitClass GetUnitClass(int classID)
    {
        foreach(UnitClass uc in unitClasses)
        {
            if (uc.ClassID == classID)
                return uc;
        }
        return null;
    }

    /// <summary>
    /// Each property returns a new list of only enabled cards. Callers can change the result
    /// without touching the serialized list, and each call allocates.
    /// </summary>
    public List<Production> ProductionCards { get { return productionCards.FindAll(e => e.IsEnabled); } }
    public List<CityUpgrade> CityUpgradeCards { get { return cityUpgradeCards.FindAll(e => e.IsEnabled); } }
    public List<RoadUpgrade> RoadUpgradeCards { get { return roadUpgradeCards.FindAll(e => e.IsEnabled); } }
    public List<SpecialCommand> SpecialCommandCards { get { return specialCommandCards.FindAll(e => e.IsEnabled); } }
    public List<SpecialAttack> SpecialAttackCards { get { return specialAttackCards.FindAll(e => e.IsEnabled); } }

    public List<Card> GetAllCards { get { return GetAllCardsFiltered();} }

    /// <summary>
    /// Adds groups in a fixed order: city upgrades, road upgrades, production, special attacks,
    /// then special commands. Each flag turns off one group.
    /// </summary>
    public List<Card> GetAllCardsFiltered(bool includeUnits = true, bool includeBuildings = true, bool includeSpecialAttacks = true, bool includeResources = true, bool includeSpecialCommands = true, bool includeUpgradeCards = true)
    {
        List<Card> cards = new List<Card>();

        if (includeBuildings)
        {
            foreach (CityUpgrade cu in Mod.Instance.CityUpgradeCards)
                if (includeUpgradeCards || !cu.IsCraftingUpgradeCard())
                    cards.Add(cu);
            foreach (RoadUpgrade ru in Mod.Instance.RoadUpgradeCards)
                if (includeUpgradeCards || !ru.IsCraftingUpgradeCard())
                    cards.Add(ru);
        }
        if (includeUnits)
        {
            foreach (Production p in Mod.Instance.ProductionCards)
                if (includeUpgradeCards || !p.IsCraftingUpgradeCard())
                    cards.Add(p);
        }
        if (includeSpecialAttacks)
        {
            foreach (SpecialAttack p in Mod.Instance.SpecialAttackCards)
                if (includeUpgradeCards || !p.IsCraftingUpgradeCard())
                    cards.Add(p);

        }
        if (includeSpecialCommands)
        {
            foreach (SpecialCommand p in Mod.Instance.SpecialCommandCards)
                if (includeUpgradeCards || !p.IsCraftingUpgradeCard())
                    cards.Add(p);
        }

        return cards;
    }

    public List<Card> GetAllCardsByRarity(Card.CardRarity rarity)
    {
        if (cardsByRarityCache == null)
        {
            // Adds an empty list for every rarity value first, so the card's Rarity key below
            // always exists.
            Array enumData = Enum.GetValues(typeof(Card.CardRarity));

            cardsByRarityCache = new Dictionary<Card.CardRarity, List<Card>>(enumData.Length);
            foreach (Card.CardRarity value in enumData)
                cardsByRarityCache.Add(value, new List<Card>());

            foreach(CityUpgrade cu in CityUpgradeCards)
                if (!cu.IsCraftingUpgradeCard())
                    cardsByRarityCache[cu.Rarity].Add(cu);
            foreach(RoadUpgrade ru in RoadUpgradeCards)
                if (!ru.IsCraftingUpgradeCard())
                    cardsByRarityCache[ru.Rarity].Add(ru);
            foreach(Production p in ProductionCards)
                if (!p.IsCraftingUpgradeCard())
                    cardsByRarityCache[p.Rarity].Add(p);
            foreach(SpecialAttack sa in SpecialAttackCards)
                if (!sa.IsCraftingUpgradeCard())
                    cardsByRarityCache[sa.Rarity].Add(sa);
            foreach (SpecialCommand sc in SpecialCommandCards)
                if (!sc.IsCraftingUpgradeCard())
                    cardsByRarityCache[sc.Rarity].Add(sc);
        }

        // The returned list is the cached instance shared by all callers. null comes back only for
        // a value that is not a defined rarity.
        if (cardsByRarityCache.ContainsKey(rarity))
            return cardsByRarityCache[rarity];
        return null;
    }

    public List<Card> GetAllTokensByRarity(Card.CardRarity rarity)
    {
        if (tokensByRarityCache == null)
        {
            Array enumData = Enum.GetValues(typeof(Card.CardRarity));

            tokensByRarityCache = new Dictionary<Card.CardRarity, List<Card>>(enumData.Length);
            foreach (Card.CardRarity value in enumData)
                tokensByRarityCache.Add(value, new List<Card>());

            // Mirror of the card table: only crafting upgrade cards go in, drawn from the same
            // enabled lists.
            foreach(CityUpgrade cu in CityUpgradeCards)
                if (cu.IsCraftingUpgradeCard())
                    tokensByRarityCache[cu.Rarity].Add(cu);
            foreach(RoadUpgrade ru in RoadUpgradeCards)
                if (ru.IsCraftingUpgradeCard())
                    tokensByRarityCache[ru.Rarity].Add(ru);
            foreach(Production p in ProductionCards)
                if (p.IsCraftingUpgradeCard())
                    tokensByRarityCache[p.Rarity].Add(p);
            foreach (SpecialAttack sa in SpecialAttackCards)
                if (sa.IsCraftingUpgradeCard())
                    tokensByRarityCache[sa.Rarity].Add(sa);
            foreach (SpecialCommand sc in SpecialCommandCards)
                if (sc.IsCraftingUpgradeCard())
                    tokensByRarityCache[sc.Rarity].Add(sc);
        }

        if (tokensByRarityCache.ContainsKey(rarity))
            return tokensByRarityCache[rarity];
        return null;
    }

    public void SetupStartInventory()
    {
        GameSparksManager.Instance.AddStartInventory();
    }


    /// <summary>
    /// Stores an empty deck through DeckManager, replacing the player's saved hand.
    /// </summary>
    public void ResetStoredDeck()
    {
        Deck d = new Deck();
        d.deck = new int[0];
        DeckManager.Instance.StorePlayerHand(d);
    }

    /// <summary>
    /// In single-player debug mode this ignores the saved hand and returns every enabled card
    /// except crafting upgrade cards.
    /// </summary>
    public List<Card> StoredDeck {
        get {
            if (DebugController.Instance.IsSinglePlayerDebugMode())
                return CreateDebugDeck;
            return DeckManager.Instance.LoadPlayerHandLocally();
        }
    }

    public List<Card> CreateDebugDeck { get { return GetAllCardsFiltered(true, true, true, true, true, false); } }

    /// <summary>
    /// Only the first instance is kept and survives scene loads. A later Mod destroys its whole
    /// GameObject, so other components placed on that object go with it.
    /// </summary>
    public void Awake()
    {
        // ensure only one of this singleton class exists
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            // The saved deck key is the string "deck" followed by the user id, so it can be
            // removed only when a user id is stored.
            if(clearCache && PlayerPrefs.HasKey("userID"))
            {
                string username = PlayerPrefs.GetString("userID");
                if(PlayerPrefs.HasKey("deck" + username))
                    PlayerPrefs.DeleteKey("deck" + username);
            }
        }
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// The three synced callbacks only forward to the base class.
    /// </summary>
    public override void OnSyncedStart()
    {
        base.OnSyncedStart();
    }

    public override void OnSyncedInput()
    {
        base.OnSyncedInput();
    }

    public override void OnSyncedUpdate()
    {
        base.OnSyncedUpdate();
    }

    /// <summary>
    /// Maps IDs 101, 103, 105, 107 and 109 to 1 through 5 and returns any other ID unchanged.
    /// </summary>
    public int SanitizeCardID(int id)
    {
        switch(id)
        {
            case 101:
                return 1;
            case 103:
                return 2;
            case 105:
                return 3;
            case 107:
                return 4;
            case 109:
                return 5;
        }
        return id;
    }

    public Card GetCardByID(int id)
    {
        // The ID is mapped first, so asking for 103 returns the card whose CardTypeID is 2.
        id = SanitizeCardID(id);
        List<Card> list = new List<Card>();
        // Collects enabled cards in the order city upgrade, road upgrade, special attack,
        // production, special command. A disabled card is never found, and the list is rebuilt on
        // every call.
        foreach(CityUpgrade cu in Instance.CityUpgradeCards)
        {
            list.Add(cu);
        }
        foreach(RoadUpgrade ru in Instance.RoadUpgradeCards)
        {
            list.Add(ru);
        }
        foreach(SpecialAttack sa in Instance.SpecialAttackCards)
        {
            list.Add(sa);
        }
        foreach(Production p in Instance.ProductionCards)
        {
            list.Add(p);
        }
        foreach(SpecialCommand sc in Instance.SpecialCommandCards)
        {
            list.Add(sc);
        }

        // Returns the first card whose CardTypeID matches, so if two kinds share an ID the one
        // earlier in that order wins.
        foreach(Card c in list)
        {
            if(c.CardTypeID == id)
            {
                return c;
            }
        }
        return null;
    }

    public static Mod Instance {
        get {
            return instance;
        }
    }
    public int CityStackMaxSize {
        get {
            return cityStackMaxSize;
        }
    }
    public int FrontLineStackMaxSize {
        get {
            return frontLineStackMaxSize;
        }
    }
    public FP SegmentLength {
        get {
            return segmentLength;
        }
    }
    public FP CityRadius {
        get {
            return cityRadius;
        }
    }
    public FP CityOuterRadius {
        get {
            return cityOuterRadius;
        }
    }

    public FP BaseRegenerationRate {
        get {
            return baseRegenerationRate;
        }
    }

    public FP MaximumActionPoint {
        get {
            return maximumActionPoint;
        }
    }
    public FP ActionPointRegenerationRate {
        get {
            return actionPointRegenerationRate;
        }
    }
    public FP CityHitPoints {
        get {
            return cityHitPoints;
        }
    }

    public FP GlobalDamageModifier {
        get {
            // A zero or negative value, including an unset field, falls back to 1, so damage is
            // left unscaled.
            if (globalDamageModifier > 0)
                return globalDamageModifier;
            return 1f;
        }
    }

    public FP CityDamageModifier {
        get {
            // Uses the same rule: any value that is not positive means a factor of 1.
            if (cityDamageModifier > 0)
                return cityDamageModifier;
            return 1f;
        }
    }

    /// <summary>
    /// Disabled or unknown cards are removed from the serialized list itself, so the change persists
    /// for later calls. i is decremented because RemoveAt shifts the next element into slot i.
    /// </summary>
    public List<int> InitialCardInventory
    {
        get
        {
            for(int i = 0; i < initialCardInventory.Count; ++i)
            {
                // GetCardByID sees only enabled cards, so a disabled card also comes back null at
                // this point.
                Card card = Mod.Instance.GetCardByID(initialCardInventory[i]);
                if (card == null || !card.IsEnabled)
                {
                    initialCardInventory.RemoveAt(i);
                    i--;
                }
            }

            return initialCardInventory;
        }
    }

    public int[] MapIDs { get { return mapIDs; } }
public NewPlayerMapInfo[] NewPlayerMapIDs { get { return newPlayerMapIDs; } }
    public List<int> SinglePlayerMaps { get { return singlePlayerMaps; } }
}

/// <summary>
/// Pairs a rarity with its per-level cost entries. GetUpgradeCostsForCardLevel picks a table by
/// rarity and then an entry by Level.
/// </summary>
[System.Serializable]
public class UpgradeCost
{
    public Card.CardRarity rarity;
    public List<UpgradeCostEntry> entries;

    public UpgradeCost() { }
}
