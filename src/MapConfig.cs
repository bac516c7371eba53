/*
 * Serializable per-map settings: identity, AI and city setup, camera focal distance, an optional
 * tutorial step, and a match duration that starts at DEFAULT_MATCH_DURATION.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MapConfig
{
    public static int DEFAULT_MATCH_DURATION = 300;

    [SerializeField]
    private int mapID;
    public string mapName;

    public string mapDescription;

    public MapView mapObject;

    public List<AiConfig> aiConfigs;
    public List<CityConfig> cityConfigs;

    [SerializeField, Tooltip("The player's deck for the tutorial. Cards will be drawn in the order defined.")]
    private List<int> playerDeck;

    [SerializeField, Tooltip("camera's focal distance for this map default is 2.8")]
    private float focalDistance;

    [SerializeField]
    private TutorialStep tutorialConfig;

    [Tooltip("Duration of the map (0 for unlimited)")]
    public int mapTime = DEFAULT_MATCH_DURATION;

    #region getters
    [System.Serializable]
    public class PlayerHandConfig
    {
        public int index;
        public int cardTypeID; 
    }

    public List<Card> PlayerDeck
    {
        get
        {
            // Resolves the stored card IDs through Mod.Instance on every read and keeps deck
            // order. Nothing here filters out IDs that resolve to no card.
            List<Card> cardList = new List<Card>();

            foreach(int i in playerDeck)
            {
                cardList.Add(Mod.Instance.GetCardByID(i));
            }
            return cardList;
        }
    }
    

    public float FocalDistance
    {
        get
        {
            // A value of zero or below is replaced by 2.8 and written back, so later reads skip
            // this branch.
            if(focalDistance <= 0.0f)
            {
                focalDistance = 2.8f;
            }
            return focalDistance;
        }
    }

    public bool IsTutorialMap
    {
        get
        {
            // A map counts as a tutorial whenever a tutorial step is assigned.
            return tutorialConfig != null;
        }
    }

    public TutorialStep TutorialConfig
    {
        get
        {
            return tutorialConfig;
        }
    }

    public int MapID
    {
        get
        {
            return mapID;
        }
    }
    #endregion
}
