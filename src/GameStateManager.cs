/*
 * Runs one match as a single shared instance: on synced start it picks a map from the network
 * room's custom properties, and LoadMap resets the views, unit pool, timer and FPS window. Each
 * synced tick counts the cities owned by players 1 and 2, ends the game on elimination or timeout,
 * decides the winner and submits the local player's score once. Per-name queues of inactive
 * GameObjects are shared by units and particle effects. Update samples FPS in 30-second windows
 * for tracking and sends the client back to the menu scene once it is not in a room. Awake must
 * run before LoadMap, because LoadMap pushes units into the pool that Awake creates.
 */
using Melmera.Tracking;
using System;
using System.Collections;
using System.Collections.Generic;
using TrueSync;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateManager : TrueSyncBehaviour
{
    /// <summary>
    /// Set only by the first Awake; GetMap and CreatePooledParticleSystem read through it.
    /// </summary>
    public static GameStateManager instance = null;
    public GameState gameState;
    public CampaignModel debugMaps;
    public int debugMapIndex = 0;
    public CampaignModel arenaMaps;
    public CampaignModel tutorialMaps;
    public int currentID = 1;
    public bool gameOver = false;

    /// <summary>
    /// Counted down by the deterministic delta in OnSyncedUpdate and reloaded from the map's
    /// mapTime in LoadMap.
    /// </summary>
    public FP timeLeft = MapConfig.DEFAULT_MATCH_DURATION; // seconds -> 5 minutes
    /// <summary>
    /// Player.neutralPlayerID stands for no winner; it becomes 1 or 2 by elimination or by holding
    /// a city majority at timeout.
    /// </summary>
    public int winnerID = Player.neutralPlayerID;
    public float speedFactor = 1f;

    public MatchStatistics stats;

    private bool isPaused = false;

    public GameObject rangeIndicator;

    public bool IsVsAI
    {
        get
        {
            // True with no room at all or when the local client is alone in its room.
            return (PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount == 1);
        }
    }
    public bool IsPaused
    {
        get
        {
            // Pausing only takes effect in vs-AI matches, so in a multiplayer match setting it
            // does not stop the timer or FPS sampling.
            return (IsVsAI && isPaused);
        }
        set
        {
            isPaused = value;
        }
    }

    /// <summary>
    /// Keyed by pool name, for example "u_2_7" for units or a caller-chosen name for effects; each
    /// queue holds at most poolLimit objects.
    /// </summary>
    private Dictionary<string, Queue<GameObject>> objectPool;
    [Tooltip("this is the pool limit for each type of pooled object")]
    [SerializeField]
    private int poolLimit;
    /// <summary>
    /// Incremented on each pooled push and decremented on each successful pull, so it tracks
    /// objects waiting across all queues.
    /// </summary>
    public int poolSize;
    public int initFromPool;
    public int initNewObject;
    private bool disableParticleSystem = false;

    /// <summary>
    /// FPS window state; min and max start at opposite extremes so the first sampled frame replaces
    /// both.
    /// </summary>
    private int frames = 0;
    private int sentFPSTracking = 0;
    private float timeElapsed = 0;
    private float maxFPS = float.MinValue;
    private float minFPS = float.MaxValue;

    public void Awake()
    {
        // A second instance leaves the existing pool, stats and singleton untouched.
        if (instance == null)
        {
            instance = this;
            this.isPaused = false;
            this.objectPool = new Dictionary<string, Queue<GameObject>>();
            this.stats = new MatchStatistics();
        }
    }




    public void Start()
    {
        this.rangeIndicator.SetActive(false);
        LoadingScreen.Instance.ImmediatelyCloseDoors();
    }

    public void InitDefaultMap()
    {
        if (debugMaps)
        {
            // Does nothing when debugMaps is unset; debugMapIndex must lie within its Maps list.
            LoadMap(debugMaps.Maps[debugMapIndex]);
        }
    }

    public void InitMap()
    {

        // Single-player debug mode and having no room both fall back to the debug map before any
        // room properties are read.
        if (DebugController.Instance.IsSinglePlayerDebugMode())
        {

            
            InitDefaultMap();

            return;
        }

        if(PhotonNetwork.room == null)
        {
            InitDefaultMap();
            return;
        }

        object mapIDObject;
        PhotonNetwork.room.CustomProperties.TryGetValue("mapID", out mapIDObject);
        object mapTypeObject;
        PhotonNetwork.room.CustomProperties.TryGetValue("mapType", out mapTypeObject);

        // If either property is missing, both reset to 0 so the type and id are never taken from
        // different sources.
        if (mapIDObject == null || mapTypeObject == null)
        {
            mapIDObject = 0;
            mapTypeObject = 0;
        }

        if ((int)mapTypeObject == (int)MatchTypeEnum.Tutorial)
        {
            bool mapLoaded = false;
            // Tutorial maps are matched by MapID, not by list position; with no match the debug
            // map is loaded instead.
            foreach (MapConfig mapConfig in tutorialMaps.Maps)
            {
                if (mapConfig.MapID == (int)mapIDObject)
                {
                    LoadMap(mapConfig);
                    TutorialController.Instance.EnableTutorial();
                    mapLoaded = true;
                    break;
                }
            }
            if (!mapLoaded)
            {
                InitDefaultMap();
                return;
            }
        }
        else if((int)mapTypeObject == (int)MatchTypeEnum.Arena)
        {
            // An out-of-range or negative id selects arena map 0; with 3 arena maps, an id of 5
            // loads index 0.
            if (arenaMaps.Maps.Count <= (int)mapIDObject || (int)mapIDObject < 0)
            {
                mapIDObject = 0;
            }
            LoadMap(arenaMaps.Maps[(int)mapIDObject]);
        }
        else
        {
            InitDefaultMap();
            return;
        }
    }

    public void LoadMap(MapConfig mapConfig)
    {
        gameOver = false;
        gameState.InitMap(mapConfig);
        var allMapViews = FindObjectsOfType<MapView>();
        foreach (var mapView in allMapViews)
        {
            // Only the view referenced by this config stays active; Reinitialize runs on that one
            // alone.
            mapView.gameObject.SetActive(mapConfig.mapObject == mapView);
            if (mapConfig.mapObject == mapView)
            {
                mapView.Reinitialize();
            }
        }
        var unitViews = FindObjectsOfType<UnitView>();
        // Every unit view left in the scene goes back to its pool, so the previous match's units
        // can be reused.
        foreach(var u in unitViews)
        {
            PushToUnitPool(u.gameObject);
        }

        mapConfig.mapObject.gameObject.SetActive(true);

        timeLeft = gameState.MapConfig.mapTime;
        // A mapTime of 0 means the map sets no duration, so the default is used.
        if (timeLeft == 0)
        {
            timeLeft = MapConfig.DEFAULT_MATCH_DURATION;
        }

        Camera.main.orthographicSize = mapConfig.FocalDistance;

        // Restarts FPS sampling so a new match does not report frames from the previous one.
        frames = 0;
        sentFPSTracking = 0;
        timeElapsed = 0;
        maxFPS = float.MinValue;
        minFPS = float.MaxValue;

        if (TutorialController.Instance.TutorialEnabled)
        {
            TutorialController.Instance.OnMapLoad();
        }
    }

    public void OnApplicationPause(bool pause)
    {
        // On pause the tracked session ends; on resume outside the editor the match is abandoned
        // and the client returns to the menu.
        if(pause)
        {
            TrackingController.Instance.OnSessionEnded(null);
        }
        else
        {
            if(UnityEngine.Application.isEditor)
            {
                return;
            }
            LoadingScreen.Instance.ImmediatelyCloseDoors();
            SessionData.OnMenuLoadStart();
            if (PhotonNetwork.connectedAndReady)
            {
                // Turned off so this client's scene change is not pushed to the other room
                // members.
                PhotonNetwork.automaticallySyncScene = false;
                if (PhotonNetwork.inRoom)
                {
                    // Leaving is enough here: outside single-player debug mode, Update loads the
                    // menu once the client is no longer in a room.
                    PhotonNetwork.LeaveRoom();
                }
                else
                {
                    PhotonNetwork.LoadLevel("CoW MAX/Scenes/Menu");
                }
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene("CoW MAX/Scenes/Menu");
            }
        }
    }

    public void OnApplicationQuit()
    {
        if(TrackingController.Instance != null)
        {
            TrackingController.Instance.OnSessionEnded(null);
        }
    }

    public void PushToPool(string poolName, GameObject go)
    {
        // Queues are created lazily on the first push for a name.
        if (!objectPool.ContainsKey(poolName))
        {
            objectPool[poolName] = new Queue<GameObject>();
        }
        // A full queue destroys the object instead; with poolLimit 5 and 5 queued, the sixth push
        // is destroyed.
        if (objectPool[poolName].Count < poolLimit)
        {
            ++poolSize;
            objectPool[poolName].Enqueue(go);
            go.SetActive(false);
        }
        else
        {
            Destroy(go);
        }
    }

    public GameObject PullFromPool(string poolName)
    {
        // Returns null for an unknown or empty pool, leaving creation of a new object to the
        // caller; a pulled object is reactivated first.
        if (objectPool.ContainsKey(poolName))
        {
            Queue<GameObject> poolQueue = objectPool[poolName];
  
            if (poolQueue.Count > 0)
            {
                GameObject go = poolQueue.Dequeue();
                go.SetActive(true);
                ++initFromPool;
                --poolSize;
                return go;

            }
        }

        return null;

    }

    public void PushToUnitPool(GameObject unitGO)
    {
        UnitView unitView = unitGO.GetComponent<UnitView>();
        // The key combines owner and class, for example owner 2 and class 7 give "u_2_7", so one
        // owner's units are never handed to another.
        string poolName = "u_" + unitView.Unit.OwnerID + "_" + unitView.Unit.UnitClass.ClassID;
        PushToPool(poolName, unitGO);
    }

    public GameObject PullFromUnitPool(Unit u, int ownerID)
    {
        // The owner comes from ownerID rather than from the unit, so a unit can be pulled for a
        // different owner.
        string poolName = "u_" + ownerID + "_" + u.UnitClass.ClassID;
        return PullFromPool(poolName);
    }

    public bool CreatePooledParticleSystem(string poolName, Vector3 pos, Quaternion rot)
    {
        // Once low FPS has disabled particles this reports success without spawning anything;
        // false means only that the pool was empty.
        if (disableParticleSystem == true)
        {
            return true;
        }
        GameObject go = instance.PullFromPool(poolName);
        if (go != null)
        {

            go.transform.position = pos;
            go.transform.rotation = rot;


            if (disableParticleSystem == false)
            {
                ParticleSystem[] particleSystems = go.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particleSystems.Length; ++i)
                {
                    // Only systems that are not already playing are started, so running ones are
                    // not restarted.
                    if (!particleSystems[i].isPlaying)
                    {
                        particleSystems[i].Play();
                    }

                }
            }
            return true;

        }
        return false;
    }
    public override void OnSyncedStart()
    {
        // The map is loaded before the base synced start runs.
        InitMap();
        base.OnSyncedStart();
    }

    public override void OnSyncedInput()
    {
        base.OnSyncedInput();
    }


    #region GameSparks
    public void SendScores(int[] cityCounts)
    {
        // Only the local player's own result is submitted; cityCounts[0] belongs to player 1 and
        // cityCounts[1] to player 2. With counts {4, 2}, player 1 submits a win and player 2 a
        // loss.
        if (InputController.instance.localPlayerController.player.PlayerID == 1)
        {
            // Exactly one of the three flags is 1.
            int p1Wins = cityCounts[0] > cityCounts[1] ? 1 : 0;
            int p1draws = cityCounts[0] == cityCounts[1] ? 1 : 0;
            int p1Losts = cityCounts[0] < cityCounts[1] ? 1 : 0;

            if (!DebugController.Instance.IsSinglePlayerDebugMode())
            {

                ELORating.MatchResult result;
                if (p1Wins > 0)
                {
                    result = ELORating.MatchResult.WIN;
                }
                else if (p1draws > 0)
                {
                    result = ELORating.MatchResult.DRAW;
                }
                else
                {
                    result = ELORating.MatchResult.LOST;
                }

                // The XP sent is the reward configured for the result, not a value computed from
                // the city counts.
                int rewardedXP = Mod.Instance.GetMatchRewards(result).xp;

                GameSparksManager.Instance.SubmitScore(rewardedXP, cityCounts[0], p1Wins, p1draws, p1Losts, IsVsAI);
            }

        }

        if (InputController.instance.localPlayerController.player.PlayerID == 2)
        {

            int p2Wins = cityCounts[1] > cityCounts[0] ? 1 : 0;
            int p2draws = cityCounts[1] == cityCounts[0] ? 1 : 0;
            int p2Losts = cityCounts[1] < cityCounts[0] ? 1 : 0;

            if (!DebugController.Instance.IsSinglePlayerDebugMode())
            {
                ELORating.MatchResult result;
                if (p2Wins > 0)
                {
                    result = ELORating.MatchResult.WIN;
                }
                else if (p2draws > 0)
                {
                    result = ELORating.MatchResult.DRAW;
                }
                else
                {
                    result = ELORating.MatchResult.LOST;
                }

                int rewardedXP = Mod.Instance.GetMatchRewards(result).xp;

                GameSparksManager.Instance.SubmitScore(rewardedXP, cityCounts[1], p2Wins, p2draws, p2Losts, IsVsAI);
            }
        }
    }
    #endregion GameSparks

    public void Update()
    {
        // Outside single-player debug mode, having no room at any moment returns the client to the
        // menu.
        if (!DebugController.Instance.IsSinglePlayerDebugMode())
        {
            if (!PhotonNetwork.inRoom)
            {
                if (PhotonNetwork.connectedAndReady)
                {
                    PhotonNetwork.automaticallySyncScene = false;
                    PhotonNetwork.LoadLevel("CoW MAX/Scenes/Menu");
                }
                else
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("CoW MAX/Scenes/Menu");
                }
            }
        }

        if (!gameOver && !IsPaused)
        {
            if (!DebugController.Instance.IsSinglePlayerDebugMode())
            {
                frames++;
                timeElapsed += UnityEngine.Time.deltaTime;
                // FPS is the inverse of frame time, so a deltaTime of 0.02 gives 50.
                float currentFPS = 1f / UnityEngine.Time.deltaTime;
                maxFPS = maxFPS <= currentFPS ? currentFPS : maxFPS;
                minFPS = minFPS >= currentFPS ? currentFPS : minFPS;

                // Averages per window, so 1500 frames over 30 s gives 50; the reported time is 30
                // multiplied by the report count, not the measured time.
                if (timeElapsed >= 30)
                {
                    float avgFPS = frames / timeElapsed;
                    PerformanceStats stats = new PerformanceStats();
                    stats.avgFPS = avgFPS;
                    stats.minFPS = minFPS;
                    stats.maxFPS = maxFPS;
                    sentFPSTracking++;
                    stats.timeElapsed = 30 * sentFPSTracking;
                    stats.numUnits = gameState.Map.Units.Count;
                    stats.playerID = DataManager.Instance.GetGameSparksID();
                    TrackingController.Instance.SendPerformanceData(stats);
                    frames = 0;
                    timeElapsed = 0;
                    maxFPS = float.MinValue;
                    minFPS = float.MaxValue;
                    // One window averaging below 20 turns off particle spawning, and nothing in
                    // LoadMap turns it back on.
                    if (avgFPS < 20)
                    {
                        disableParticleSystem = true;
                    }

                }
            }


        }
    }

    public void EndGame()
    {
        // Each unit's view is destroyed and the unit is removed from the graph, then the list is
        // replaced after the loop finishes iterating.
        foreach (Unit u in GetMap().Units)
        {
            Destroy(u.UnitView.gameObject);
            u.RemoveUnitFromGraph();
        }

        GetMap().Units = new List<Unit>();
        gameOver = true;
    }
    public override void OnSyncedUpdate()
    {
        base.OnSyncedUpdate();
        if (!gameOver)
        {
            winnerID = Player.neutralPlayerID;

            int[] cityCounts = CountNumberOfCities();
            float totalNumCities = instance.gameState.GetMap().GetCities().Count;

            // If both sides reach zero cities in the same tick, the second check runs last and
            // leaves 1 as the winner.
            if (cityCounts[0] == 0)
            {

                winnerID = 2;
                EndGame();
            }
            if (cityCounts[1] == 0)
            {
                winnerID = 1;
                EndGame();
            }
            // The timer is still checked on a tick where elimination has already ended the game;
            // if it has also expired, the majority rule below replaces the elimination winner.
            timeLeft -= IsPaused ? 0 : TrueSyncManager.DeltaTime;
            if (timeLeft <= 0)
            {
                EndGame();
                if (!TutorialController.Instance.TutorialEnabled)
                {
                    // A win needs more than half of all cities: with 10 cities, 6 wins and 5
                    // leaves the result neutral.
                    if (cityCounts[0] > totalNumCities * 0.5f)
                    {
                        winnerID = 1;
                    }
                    else if (cityCounts[1] > totalNumCities * 0.5f)
                    {
                        winnerID = 2;
                    }
                    else
                    {
                        winnerID = Player.neutralPlayerID;
                    }
                }
            }

            // The outer !gameOver guard makes this run only on the tick the game ends, so scores
            // are sent once.
            if (gameOver && !TutorialController.Instance.TutorialEnabled)
            {
                SendScores(cityCounts);
            }
        }
    }

    public int[] CountNumberOfCities()
    {
        // Index 0 counts owner 1 and index 1 counts owner 2; cities with any other owner, such as
        // neutral ones, are ignored.
        int[] counts = new int[2];
        counts[0] = 0;
        counts[1] = 0;
        foreach (var c in gameState.Map.GetCities())
        {
            if (c.OwnerID == 1)
            {
                counts[0]++;
            }

            if (c.OwnerID == 2)
            {
                counts[1]++;
            }
        }
        return counts;
    }

    public static GameMap GetMap()
    {
        // Returns null when there is no instance or no game state yet.
        if (instance && instance.gameState != null)
            return instance.gameState.GetMap();
        else
            return null;
    }
}
