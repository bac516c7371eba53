/*
 * A persistent singleton that gathers game telemetry, builds a session id and posts JSON records
 * over HTTP. Each public Send method fills a string-keyed dictionary. Upload serialises that
 * dictionary to a JSON object with a timestamp and hands it to the string overload, which posts it
 * to a path chosen by index and type. Failed posts are stored in PlayerPrefs slots and retried by
 * UploadFailedRequests when the first instance wakes. Session state lives in SessionData and the
 * static session id, and Update reports first-session playtime marks until OnSessionEnded clears
 * the first-session flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;

using Melmera.Utils;
using System;
using System.Security.Cryptography;

namespace Melmera.Tracking
{
    public class TrackingController : MonoBehaviour 
    {
        /// <summary>
        /// Called by Upload after the post has finished, whether it succeeded or was saved for
        /// retry.
        /// </summary>
        public delegate void OnUploadFinished();

        /// <summary>
        /// Set in Awake and again in OnSessionStarted; it stays null until the first instance has
        /// woken.
        /// </summary>
        static string sessionIdentifier = null;
        private static TrackingController _instance;

        /// <summary>
        /// Created in Awake by the factory from the adapter value chosen in the inspector.
        /// </summary>
        private ITrackingAdapter dataStorageAdapter;

        [SerializeField]
        [Tooltip("Adapter to be used for data storing")]
        private SupportedTrackingAdapters adapter;

        #region activitySegments
        /// <summary>
        /// Flags for the first-session playtime marks that Update reports; each is set once, so a
        /// mark is posted at most once per controller.
        /// </summary>
        private bool submittedFirstSession30MinMark;
        private bool submittedFirstSession15MinMark;
        private bool submittedFirstSession10MinMark;
        private bool submittedFirstSession5MinMark;
        private bool submittedFirstSession2MinMark;
        private bool submittedFirstSession1MinMark;
        private bool submittedFirstSession30SecMark;
        #endregion

        #region publicMethods
        /// <summary>
        /// Every upload that carries sessionID reads it from here.
        /// </summary>
        public static string SessionIdentifier
        {
            get
            {
                return sessionIdentifier;
            }
        }

        /// <summary>
        /// Hashes the string's bytes in the platform default encoding with MD5 and wraps the
        /// 16-byte digest as a Guid, so the same input always yields the same id.
        /// </summary>
        static System.Guid StringToGUID(string value)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.Default.GetBytes(value));


            return new System.Guid(data);
 
        }
        /// <summary>
        /// The first controller to wake becomes the instance and persists across scene loads. It
        /// records the session start in milliseconds since the epoch, and treats the run as a first
        /// session when PlayerPrefs has no userID. Later copies destroy their own GameObject, so
        /// only one controller uploads.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            {
                this.dataStorageAdapter = TrackingAdapterFactory.Instentiate(adapter);
            
                _instance = this;
                DontDestroyOnLoad(gameObject);

                SessionData.sessionStart = Utils.Utils.Timestamp(DateTime.UtcNow);

                string accountId = string.Empty;
                if(PlayerPrefs.HasKey("userID"))
                {
                    accountId = PlayerPrefs.GetString("userID");
                    SessionData.firstSession = false;
                }
                else
                {
                    SessionData.firstSession = true;
                }

                string macId = SystemInfo.deviceUniqueIdentifier;
                string gpuId = SystemInfo.graphicsDeviceID.ToString();
                string timestamp = Utils.Utils.GetUnixTimeStampFromDate(DateTime.UtcNow).ToString();

                Debug.Log(accountId);
               Debug.Log(macId);
                Debug.Log(gpuId);
                Debug.Log(timestamp);

                 // The session id hashes the account id, GPU id, device id and the current
                 // millisecond timestamp; the timestamp makes the hashed input change between
                 // launches on one device.
                 sessionIdentifier =  StringToGUID(accountId + gpuId + macId + timestamp).ToString();
                // Run here so that requests which failed in an earlier run are resent once the
                // instance exists.
                UploadFailedRequests();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Update() {

            // Runs only while the app has focus, during a first session, and before the 30-minute
            // mark has been sent.
            if(Application.isFocused  && SessionData.firstSession && !submittedFirstSession30MinMark) 
            {
                // SessionData.sessionStart holds milliseconds since the Unix epoch in UTC, so
                // adding it to the epoch rebuilds the start time.
                DateTime sessionStartTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                sessionStartTime = sessionStartTime.AddMilliseconds(SessionData.sessionStart); 


                double minutesSinceSessionStart = DateTime.UtcNow.Subtract(sessionStartTime).TotalMinutes;
                   
                string playerID = string.Empty;
                if (DataManager.Instance != null)
                {
                    playerID = DataManager.Instance.GetGameSparksID();
                }

                // The else-if chain posts at most one mark per frame, taking the largest threshold
                // that is due. At 3 minutes, with the 30-second and 1-minute marks already sent,
                // only the 2-minute mark fires. Once the 30-minute flag is set the outer test
                // fails, so if the first check came after 30 minutes the smaller marks are never
                // posted.
                if(minutesSinceSessionStart >= 30.0 && !submittedFirstSession30MinMark)
                {
                    submittedFirstSession30MinMark = true;
                    SendFirstSessionData(playerID, SessionData.sessionStart, 30);
                }
                else if (minutesSinceSessionStart >= 15.0 && !submittedFirstSession15MinMark)
                {
                    submittedFirstSession15MinMark = true;
                    SendFirstSessionData(playerID, SessionData.sessionStart, 15);
                }
                else if (minutesSinceSessionStart >= 10.0 && !submittedFirstSession10MinMark)
                {
                    submittedFirstSession10MinMark = true;
                    SendFirstSessionData(playerID, SessionData.sessionStart, 10);
                }
                else if (minutesSinceSessionStart >= 5.0 && !submittedFirstSession5MinMark)
                {
                    submittedFirstSession5MinMark = true;
                    SendFirstSessionData(playerID, SessionData.sessionStart, 5.0);
                }
                else if (minutesSinceSessionStart >= 2.0 && !submittedFirstSession2MinMark)
                {
                    submittedFirstSession2MinMark = true;
                    SendFirstSessionData(playerID, SessionData.sessionStart, 2.0);
                }
                else if (minutesSinceSessionStart >= 1.0 && !submittedFirstSession1MinMark)
                {
                    submittedFirstSession1MinMark = true;
                    SendFirstSessionData(playerID, SessionData.sessionStart, 1.0);
                }
                else if (minutesSinceSessionStart >= 0.5 && !submittedFirstSession30SecMark)
                {
                    submittedFirstSession30SecMark = true;
                    SendFirstSessionData(playerID, SessionData.sessionStart, 0.5);
                }
            }           

        }

        /// <summary>
        /// Starts a new session by resetting the start time and regenerating the session id the
        /// same way Awake does. It leaves the first-session flag and the mark flags unchanged.
        /// </summary>
        public void OnSessionStarted()
        {
            SessionData.sessionStart = Utils.Utils.Timestamp(DateTime.UtcNow);

           string accountId = string.Empty;
            if(PlayerPrefs.HasKey("userID"))
            {
                accountId = PlayerPrefs.GetString("userID");
            }

            string macId = SystemInfo.deviceUniqueIdentifier;
            string gpuId = SystemInfo.graphicsDeviceID.ToString();
            string timestamp = Utils.Utils.GetUnixTimeStampFromDate(DateTime.UtcNow).ToString();

           Debug.Log(accountId);
            Debug.Log(macId);
            Debug.Log(gpuId);
            Debug.Log(timestamp);

            sessionIdentifier =  StringToGUID(accountId + gpuId + macId + timestamp).ToString();

        }
        /// <summary>
        /// Does nothing unless DataManager exists and returns a non-null player id. Session length
        /// is measured in seconds from SessionData.sessionStart to now.
        /// </summary>
        public void OnSessionEnded(OnUploadFinished callBack = null)
        {
            if (DataManager.Instance != null)
            {
                string playerID = DataManager.Instance.GetGameSparksID();
                if (playerID != null) //user may not have played a single PvP match(no playerID) or otherwise is being troublesome
                {
                    DateTime sessionStartTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    sessionStartTime = sessionStartTime.AddMilliseconds(SessionData.sessionStart);  
                    double totalSessionLength = DateTime.UtcNow.Subtract(sessionStartTime).TotalSeconds;


                    // A first session's time is split at the tutorial. With 600 seconds in total
                    // and the tutorial done after 240, it reports 240 in the tutorial and 360
                    // after; if the tutorial is not finished, all 600 count as tutorial time.
                    // Clearing the flag afterwards stops Update from posting further marks.
                    if (SessionData.firstSession)
                    {
                        int timeInTutorial;
                        int timeAfterTutorial;

                        // The tutorial counts as finished only when a TutorialController exists
                        // and its tutorial is no longer enabled.
                        bool firstSessionHasCompletedTutorial =  TutorialController.Instance != null && !TutorialController.Instance.TutorialEnabled;

                        if(firstSessionHasCompletedTutorial)
                        {
                            timeInTutorial = (int)SessionData.TutorialCompletionLength;
                            timeAfterTutorial = (int)(totalSessionLength - SessionData.TutorialCompletionLength);
                        }
                        else
                        {
                            timeInTutorial = (int)totalSessionLength;
                            timeAfterTutorial = 0;
                        }


                        Instance.SendFirstSessionData(playerID, SessionData.sessionStart, timeInTutorial, timeAfterTutorial, firstSessionHasCompletedTutorial);
                        SessionData.firstSession = false;
                    }               

                    // The callback goes to the session upload, so it runs after that post
                    // completes.
                    Instance.SendSessionData(playerID, SessionData.sessionStart, (int)totalSessionLength, callBack);
                }
                
            }
        }

        /// <summary>
        /// Wraps the data in a TrackingEntry, which stamps the creation time, and sends it through
        /// SendMatchStats.
        /// </summary>
        public void SubmitMatchStatistics(string playerID, string category, MatchStatistics data)
        {
            TrackingEntry<MatchStatistics> trackingEntry = new TrackingEntry<MatchStatistics>(playerID, category, data);
            SendMatchStats(trackingEntry);
        }

        /// <summary>
        /// The player id comes from the argument; only r, placement and c are copied from the
        /// stats.
        /// </summary>
        public void SendMarketingStatistics(string playerID, MarketingStats data)
        {
            Dictionary<string, object> marketingData = new Dictionary<string, object>();

            marketingData["playerID"] = playerID;
            marketingData["r"] = data.r;
            marketingData["placement"] = data.placement;
            marketingData["c"] = data.c;
            marketingData["location"] = Location;

            StartCoroutine(Upload(marketingData, "marketing", "install"));
        }

        /// <summary>
        /// Device details are added after the frame figures, followed by the stored location.
        /// </summary>
        public void SendPerformanceData(PerformanceStats data)
        {
            Dictionary<string, object> performanceData = new Dictionary<string, object>();

            performanceData["playerID"] = data.playerID;
            performanceData["avgFPS"] = data.avgFPS;
            performanceData["minFPS"] = data.minFPS;
            performanceData["maxFPS"] = data.maxFPS;
            performanceData["timeElapsed"] = data.timeElapsed;
            performanceData["numUnits"] = data.numUnits;

            CollectDeviceInfo(performanceData);

            performanceData["location"] = Location;

            StartCoroutine(Upload(performanceData, "performance", "fps"));
        }

        /// <summary>
        /// Writes the device model, operating system, processor count, frequency and type, and
        /// memory size into the given dictionary under fixed keys, overwriting any existing
        /// entries.
        /// </summary>
        private void CollectDeviceInfo(Dictionary<string, object> values)
        {
            if (values == null)
            {
                values = new Dictionary<string, object>();
            }

            values["deviceModel"] = SystemInfo.deviceModel;
            values["OS"] = SystemInfo.operatingSystem;
            values["processorCount"] = SystemInfo.processorCount;
            values["processorFrequency"] = SystemInfo.processorFrequency;
            values["processorType"] = SystemInfo.processorType;
            values["memory"] = SystemInfo.systemMemorySize;
        }



        /// <summary>
        /// The length is whatever the caller passes; OnSessionEnded passes whole seconds.
        /// </summary>
        public void SendSessionData(string playerID, long sessionStart, int sessionLength, OnUploadFinished callBack = null)
        {
            Dictionary<string, object> activityData = new Dictionary<string, object>();

            activityData["playerID"] = playerID;
            activityData["sessionID"] = SessionIdentifier;
            activityData["start"] = sessionStart;
            activityData["length"] = sessionLength;
            activityData["location"] = Location;

            StartCoroutine(Upload(activityData, "session", "session", callBack));
        }

        /// <summary>
        /// Posts one loading step tagged with the session id, start time and first-session flag;
        /// unlike the dictionary overload, it adds no location.
        /// </summary>
        public void SendLoadingProcessData(string playerID, string step, OnUploadFinished callBack = null)
        {
            Dictionary<string, object> loadData = new Dictionary<string, object>();

            loadData["sessionID"] = SessionIdentifier;
            loadData["sessionStart"] = SessionData.sessionStart;
            loadData["playerID"] = playerID;
            loadData["step"] = step;
            loadData["firstSession"] = SessionData.firstSession;

            StartCoroutine(Upload(loadData, "loading", "loading", callBack));
        }

        /// <summary>
        /// DataManager.Instance must be set, because the player id is read from it. The caller's
        /// entries are merged in through the Merge extension after the base fields are set.
        /// </summary>
        public void SendLoadingProcessData(Dictionary<string, object> loginData)
        {
            Dictionary<string, object> loadData = new Dictionary<string, object>();

            loadData["sessionID"] = SessionIdentifier;
            loadData["sessionStart"] = SessionData.sessionStart;
            loadData["playerID"] = DataManager.Instance.GetGameSparksID();
            loadData["firstSession"] = SessionData.firstSession;
            loadData["location"] = Location;


            loadData.Merge(loginData);

            StartCoroutine(Upload(loadData, "loading", "loading"));
        }
        /// <summary>
        /// The final first-session summary, sent from OnSessionEnded with the tutorial time split
        /// and the completion flag.
        /// </summary>
        public void SendFirstSessionData(string playerID, long sessionStart, int timeInTutorial, int timeAfterTutorial, bool hasFinishedTutorial)
        {
            Dictionary<string, object> tutorialData = new Dictionary<string, object>();

            tutorialData["playerID"] = playerID;
            tutorialData["sessionID"] = SessionIdentifier;
            tutorialData["start"] = sessionStart;
            tutorialData["timeInTutorial"] = timeInTutorial;
            tutorialData["timeAfterTutorial"] = timeAfterTutorial;
            tutorialData["hasFinishedTutorial"] = hasFinishedTutorial;
            tutorialData["location"] = Location;

            StartCoroutine(Upload(tutorialData, "firstsession", "firstsession"));
        }

        /// <summary>
        /// A playtime mark posted from Update, in minutes such as 0.5 or 30; because playtime is a
        /// double, Upload writes it as a quoted string.
        /// </summary>
        public void SendFirstSessionData(string playerID, long sessionStart, double playtime)
        {
            Dictionary<string, object> sessionData = new Dictionary<string, object>();

            sessionData["playerID"] = playerID;
            sessionData["sessionID"] = SessionIdentifier;
            sessionData["start"] = sessionStart;
            sessionData["playtime"] = playtime;
            sessionData["location"] = Location;

            StartCoroutine(Upload(sessionData, "firstsession", "firstsession"));
        }

        public void SendCraftingData(string playerID, int recipeID, int cardTypeID, string cardName, int cardLevel)
        {
            Dictionary<string, object> craftingData = new Dictionary<string, object>();

            craftingData["playerID"] = playerID;
            craftingData["recipeID"] = recipeID;
            craftingData["cardTypeID"] = cardTypeID;
            craftingData["cardName"] = cardName;
            craftingData["cardLevel"] = cardLevel;
            craftingData["location"] = Location;

            StartCoroutine(Upload(craftingData, "crafting", "crafting"));
        }

        /// <summary>
        /// The caller's type string becomes the endpoint type under the menu scene load index; no
        /// location is added.
        /// </summary>
        public void SendMenuSceneLoadingData(string playerID, int length, string type)
        {
            Dictionary<string, object> menuSceneData = new Dictionary<string, object>();

            menuSceneData["playerID"] = playerID;
            menuSceneData["length"] = length;

            StartCoroutine(Upload(menuSceneData, "menusceneload", type));
        }

        /// <summary>
        /// Records the wait for an opponent and the wait for the scene under opponentSearch and
        /// scene; no location is added.
        /// </summary>
        public void SendGameSceneLoadingData(string playerID, int waitForOpponentLength, int waitForSceneLoadLength)
        {
            Dictionary<string, object> gameSceneData = new Dictionary<string, object>();

            gameSceneData["playerID"] = playerID;
            gameSceneData["opponentSearch"] = waitForOpponentLength;
            gameSceneData["scene"] = waitForSceneLoadLength;

            StartCoroutine(Upload(gameSceneData, "gamesceneload", "gamesceneload"));          
        }

        /// <summary>
        /// Null until the first controller's Awake runs.
        /// </summary>
        public static TrackingController Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// A login record carrying the session id and location.
        /// </summary>
        public void SendUserActivity(string playerID)
        {
            Dictionary<string, object> activityData = new Dictionary<string, object>();

            activityData["playerID"] = playerID;
            activityData["sessionID"] = SessionIdentifier;
            activityData["location"] = Location;

            StartCoroutine(Upload(activityData, "activity", "login"));
        }

        public void SendTutorialActivity(string playerID, int stepID, bool success)
        {
            Dictionary<string, object> activityData = new Dictionary<string, object>();

            activityData["playerID"] = playerID;
            activityData["stepID"] = stepID;
            activityData["success"] = success;
            activityData["location"] = Location;

            StartCoroutine(Upload(activityData, "tutorial", "step"));
        }

        /// <summary>
        /// won is a bool, so Upload writes it as 1 or 0; vsAI selects the AI or PvP type.
        /// </summary>
        public void SendMatchActivity(string playerID, bool vsAI, bool result, int stars)
        {
            Dictionary<string, object> activityData = new Dictionary<string, object>();

            activityData["playerID"] = playerID;
            activityData["won"] = result;
            activityData["stars"] = stars;
            activityData["location"] = Location;

            StartCoroutine(Upload(activityData, "match", vsAI ? "AI" : "PvP"));
        }

        /// <summary>
        /// stars is filled from cityCaptures. Deck cards are counted per id, so a deck of [3, 3, 7]
        /// gives deck_3 = 2 and deck_7 = 1. Each used card id adds used_&lt;id&gt; with its count.
        /// </summary>
        public void SendMatchStats(TrackingEntry<MatchStatistics> entry)
        {       
            MatchStatistics matchStats = entry.Data;

            Dictionary<string, object> trackedData = new Dictionary<string, object>();

            trackedData["playerID"] = entry.PlayerID;

            trackedData["result"] = (int)matchStats.result;

            trackedData["stars"] = entry.Data.cityCaptures;

            // playerDeck and its deck array must be set, since they are read without null checks.
            int[] deck = matchStats.playerDeck.deck;
            foreach (int cardID in deck)
            {
                string key = "deck_" + cardID;
                if(trackedData.ContainsKey(key))
                {
                    trackedData[key] = ((int)trackedData[key]) + 1;

                }
                else
                {
                    trackedData[key] = 1;
                }

            }       

            foreach (KeyValuePair<int, int> currentCardUsage in matchStats.usedCards)
            {
                trackedData["used_" + currentCardUsage.Key] = currentCardUsage.Value;
            }

            trackedData["location"] = Location;

            StartCoroutine(Upload(trackedData, "balancing", "match"));
        }
        #endregion
        #region retention
        /// <summary>
        /// Converts the account creation and last-seen timestamps to local time, then counts whole
        /// days since creation, once for now and once for the last visit. The last-login time is
        /// updated before the check, so it changes even when nothing is posted.
        /// </summary>
        public void ProcessActivityData(PlayerActivityData data) {

            DateTimeKind utc = System.DateTimeKind.Utc;

            DateTime localCreation = Utils.Utils.TimestampToDate(data.activity.creation, utc).ToLocalTime();
            DateTime localLastSeen = Utils.Utils.TimestampToDate(data.activity.lastSeen, utc).ToLocalTime();

            int currentDay = (DateTime.Now - localCreation).Days;
            int previousDay = (localLastSeen - localCreation).Days;

            long ts = Utils.Utils.Timestamp(DateTime.UtcNow);

            GameSparksManager.Instance.UpdateLastLogin(ts);

            // Suppose the account was created three days ago and last seen yesterday: currentDay
            // is 3 and previousDay is 2, so retention is posted. A second visit today gives 3 and
            // 3, and the method returns. Day 0 is never skipped, so every visit on the creation
            // day posts.
            if (currentDay > 0 && currentDay == previousDay)
            {
                //when a user plays more than once a day we don't record it as an additional day of activity
                return;
            }

            SendRetentionStats(DataManager.Instance.GetGameSparksID(), currentDay, previousDay, Location);

        }

        /// <summary>
        /// The location arrives as an argument instead of being read from Location here.
        /// </summary>
        private void SendRetentionStats(string playerID, int day, int previousDay, string location)
        {
            Dictionary<string, object> activityData = new Dictionary<string, object>();

            activityData["playerID"] = playerID;
            activityData["sessionID"] = SessionIdentifier;
            activityData["day"] = day;
            activityData["previousDay"] = previousDay;
            activityData["location"] = location;

            StartCoroutine(Upload(activityData, "activity", "retention"));
        }
        #endregion
        #region privateMethods

        /// <summary>
        /// Values are serialised by their runtime type, numbers in the invariant culture. int and
        /// float are written bare and bool as 1 or 0. Everything else, including long and double,
        /// is quoted; null is written as an empty string.
        /// </summary>
        private IEnumerator Upload(Dictionary<string, object> trackedData, string index, string type, OnUploadFinished callBack = null)
        {
            // Each pair ends with a comma, and the timestamp, added last without one, closes the
            // list. A dictionary of playerID "p1" and won true gives
            // {"playerID":"p1","won":1,"timestamp":N}, where N is the current milliseconds since
            // the epoch.
            string formData = string.Empty;
            foreach (KeyValuePair<string, object> entry in trackedData)
            {
                if (typeof(int) == entry.Value?.GetType() || typeof(float) == entry.Value?.GetType())
                {
                    formData += "\"" + EscapeJson(entry.Key) + "\":" + Convert.ToString(entry.Value, CultureInfo.InvariantCulture) + ",";
                }
                else if (typeof(bool) == entry.Value?.GetType())
                {
                    formData += "\"" + EscapeJson(entry.Key) + "\":" + (((bool)entry.Value) ? 1 : 0) + ",";
                }
                else
                {
                    formData += "\"" + EscapeJson(entry.Key) + "\":\"" + EscapeJson(Convert.ToString(entry.Value, CultureInfo.InvariantCulture)) + "\",";
                }

            }
            // The timestamp comes from GetUnixTimeStampFromDate with a UTC time, giving
            // milliseconds since the epoch.
            formData += "\"timestamp\":" + Utils.Utils.GetUnixTimeStampFromDate(DateTime.UtcNow);

            formData = "{" + formData + "}";

            Debug.Log(formData);

            // Yielding the inner enumerator makes Unity run the post to completion before the
            // callback below runs, whether the post succeeded or was saved for retry.
            yield return Upload(formData, index, type);

            if(callBack != null)
            {
                callBack();
            }
                  
        }

        private static string EscapeJson(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        static string location = null;
        /// <summary>
        /// Reads back an empty string while unset, so uploads never carry a null location; the
        /// setter stores whatever it is given, including null.
        /// </summary>
        public static string Location
        {
            get
            {
              location = (location == null) ? string.Empty : location;
                return location;
            }

            set
            {
                location = value;
            }
        }

          /// <summary>
          /// Posts the UTF-8 JSON with a JSON content type and a Basic authorization header to a
          /// path built from index and type. On a transport error the body is saved with its index
          /// and type for a later retry; otherwise the response text is logged.
          /// </summary>
          private IEnumerator Upload(string formData, string index, string type)
            {
              UTF8Encoding encoding = new UTF8Encoding();
              Dictionary<string, string> postHeader = new Dictionary<string, string>();
              postHeader.Add("Content-Type", "application/json");
              postHeader.Add("Authorization", "Basic " + System.Convert.ToBase64String(
              System.Text.Encoding.ASCII.GetBytes("USERNAME_PLACEHOLDER:PASSWORD_PLACEHOLDER")));

              WWW postRequest = new WWW("http://tracking.example/e2data-" + index + "/" + type + "/"  , encoding.GetBytes(formData), postHeader);
              yield return postRequest;
              if (postRequest.error != null)
              {
                 Debug.LogWarning(postRequest.error);
                  SaveFailedRequest(index, type, formData);
              }
              else
              {
                  Debug.Log(postRequest.text);
              }
            }

        /// <summary>
        /// Failed requests live in 1-based PlayerPrefs slots under a shared counter. With the
        /// counter at 2, a new failure is stored in slot 3 and the counter becomes 3. Save writes
        /// the entries to disk at once.
        /// </summary>
        private void SaveFailedRequest(string index, string type, string data)
        {
            int numTrackingRequests = PlayerPrefs.GetInt("failedTrackingRequests", 0);
            numTrackingRequests += 1;
            PlayerPrefs.SetInt("failedTrackingRequests", numTrackingRequests);
            PlayerPrefs.SetString("failedTrackingRequestData"+numTrackingRequests, data);
            PlayerPrefs.SetString("failedTrackingRequestIndex" + numTrackingRequests, index);
            PlayerPrefs.SetString("failedTrackingRequestType"+numTrackingRequests, type);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Reads every slot from 1 to the counter. It deletes the keys of any slot missing one of
        /// its three entries and builds an upload for each remaining slot.
        /// </summary>
        public void UploadFailedRequests()
        {
            int count = PlayerPrefs.GetInt("failedTrackingRequests", 0);

            if(count == 0)
            {
                return;
            }

            List<IEnumerator> uploadTasks = new List<IEnumerator>(count);


            for(int allFailedRequestID = 1; allFailedRequestID <= count; ++allFailedRequestID)
            {

                if(!PlayerPrefs.HasKey("failedTrackingRequestData"+allFailedRequestID) ||
                    !PlayerPrefs.HasKey("failedTrackingRequestIndex"+allFailedRequestID) ||
                    !PlayerPrefs.HasKey("failedTrackingRequestType"+allFailedRequestID)
                )
                {
                    // We should never get here, but just in case someone tried tempering with the file
                    // We don't want anything other than correct data to be saved in PlayerPrefs
                    PlayerPrefs.DeleteKey("failedTrackingRequestData"+allFailedRequestID);
                    PlayerPrefs.DeleteKey("failedTrackingRequestIndex"+allFailedRequestID);
                    PlayerPrefs.DeleteKey("failedTrackingRequestType"+allFailedRequestID);

                    continue;
                }

                string data = PlayerPrefs.GetString("failedTrackingRequestData"+allFailedRequestID);
                string index = PlayerPrefs.GetString("failedTrackingRequestIndex"+allFailedRequestID);
                string type = PlayerPrefs.GetString("failedTrackingRequestType"+allFailedRequestID);

                IEnumerator uploadTask = Upload(data, index, type);

                uploadTasks.Add(uploadTask);

            }

            // The counter is reset and saved before any retry starts, so retries that fail again
            // are stored from slot 1 over the old entries instead of after them.
            PlayerPrefs.SetInt("failedTrackingRequests", 0);
            PlayerPrefs.Save();

            foreach (IEnumerator uploadTask in uploadTasks)
            {
                // Each retry uses the string Upload, so no callback runs and the stored body,
                // timestamp included, is sent unchanged.
                StartCoroutine(uploadTask);
            }
        }
        #endregion
    }
}
