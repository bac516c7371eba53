/*
 * Provides one persistent instance of inspector-set debug switches: a game-scene flag read as
 * single-player debug mode, tutorial overrides, an optional logout button and a clean-start
 * option. In debug builds, holding Space while pressing a letter key adds a card, opens a victory
 * pack, or debits or credits soft currency. Other code reads the switches through Instance, which
 * is null until the first Awake.
 */
using System.Collections.Generic;
using UnityEngine;

//Use this to contorl certain debug behaviors for the game.
//Place on the ObjectManger on the main_menu scene!
public class DebugController : MonoBehaviour {

    //The instance of this singleton class.
    private static DebugController _instance = null;

    /// <summary>
    /// Returned by IsSinglePlayerDebugMode, which lets DataManager use a fixed user ID when none is
    /// saved.
    /// </summary>
    [Tooltip("Set this to true if you are in the game scene.")]
    [SerializeField]
    bool isGameScene = false;

    [Tooltip("Set this to true if you want to delete all locally stored data at the start.")]
    [SerializeField]
    bool cleanStart = false;

    [Tooltip("Set this to true if you want to enable the logout button.")]
    [SerializeField]
    bool logoutButtonEnabled = false;

    /// <summary>
    /// TutorialStep has no setter, so the step comes only from the inspector.
    /// </summary>
    [SerializeField]
    bool debugTutorial = false;
    [SerializeField]
    int tutorialStep = 0;

    [SerializeField]
    GameObject logoutButton = null;

    // Use this for initialization
    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);

            // Clean start only removes the stored deck of the last saved user id; other saved
            // data stays.
            if (cleanStart)
            {
                if (PlayerPrefs.HasKey("userID"))
                {
                    string username = PlayerPrefs.GetString("userID");
                    // The key is the prefix plus the ID, so an ID of abc removes deckabc.
                    if (PlayerPrefs.HasKey("deck" + username))
                        PlayerPrefs.DeleteKey("deck" + username);
                }
            }

            // The button is only switched on here, never hidden.
            if (logoutButtonEnabled && logoutButton != null)
            {
                logoutButton.SetActive(true);
            }
        }

        else
        {
            Destroy(this.gameObject);
        }
    }

    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
       
        // Non-debug builds ignore every shortcut below.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        // GetKeyDown fires for one frame per letter press, while GetKey only needs Space held, so
        // each combination acts once per press.
        if(Input.GetKeyDown(KeyCode.N) && Input.GetKey(KeyCode.Space))
        {
            GameSparksManager.Instance.AddCardToInventory(1, 100);
        }
        if(Input.GetKeyDown(KeyCode.P) && Input.GetKey(KeyCode.Space))
        {
            List<Card> cards;
            int packid = CardPackController.Instance.AwardAndOpenVictoryPack(out cards);
            string cardsStr = string.Empty;
            // Builds comma-prefixed rarity numbers, so pack 7 with rarities 0 and 2 logs 7,0,2.
            cards.ForEach((e) => {
                cardsStr = cardsStr + "," + (int)e.Rarity;
            });

           Debug.Log(packid + cardsStr);
        }
        if (Input.GetKeyDown(KeyCode.T) && Input.GetKey(KeyCode.Space))
        {
            // T debits and R credits the same amount, so one press of each cancels out.
            GameSparksManager.Instance.DebitCurrency("soft_currency", 50);
        }
        if (Input.GetKeyDown(KeyCode.R) && Input.GetKey(KeyCode.Space))
        {
            GameSparksManager.Instance.CreditCurrency("soft_currency", 50, "Debug");
        }
        
    }
    
    public bool IsSinglePlayerDebugMode()
    {
        return isGameScene;
    }

    public static DebugController Instance
    {
        get { return _instance; }
    }

    public bool TutorialEnabled
    {
        get { return debugTutorial; }
        set { debugTutorial = value; }
    }

    public int TutorialStep
    {
        get { return tutorialStep; }
    }
}
