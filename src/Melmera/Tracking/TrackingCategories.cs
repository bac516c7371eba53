/*
 * Defines the tracked record types. MatchStatistics counts card uses, unit kills and unit deaths
 * per id in dictionaries, and renders each dictionary as a JSON array. PerformanceStats and
 * MarketingStats are plain field bags that TrackingController copies into upload dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melmera.Tracking
{
	[Serializable]
    public class MatchStatistics : BaseData
    {
        #region fields
        public ELORating.MatchResult result;
        public Deck playerDeck;

        public Dictionary<int, int> usedCards;
        public string playerID;
		public Dictionary<int, int> unitKills;
		public Dictionary<int, int> unitDeaths;
		public int cityCaptures;
		public int cityLosts;
        #endregion

        #region GettersSetters

        /// <summary>
        /// The constructor creates empty counters and zeroes the city counts, so the Insert methods
        /// and JSON properties work without null checks.
        /// </summary>
        public MatchStatistics() : base() 
        {
			usedCards = new Dictionary<int, int>();
			unitKills = new Dictionary<int, int>();
			unitDeaths = new Dictionary<int, int>();
			cityCaptures = 0;
			cityLosts = 0;
        }

		/// <summary>
		/// Adds amount to an existing id or starts the id at amount, so two InsertUnitKill(4) calls
		/// leave unitKills[4] at 2.
		/// </summary>
		private void IncrementStat(Dictionary<int, int> stat, int id, int amount)
		{
			if(stat.ContainsKey(id))
			{
				stat[id] += amount;
			}
			else 
			{
				stat[id] = amount;
			}
		}

	    public void InsertCardUsage(int cardID)
		{
			IncrementStat(usedCards, cardID, 1);
		}
		public void InsertUnitKill(int unitID)
		{
			IncrementStat(unitKills, unitID, 1);
		}
		public void InsertUnitDeath(int unitID)
		{
			IncrementStat(unitDeaths, unitID, 1);
		}

		/// <summary>
		/// Every pair is written with a trailing comma, which is cut before the brackets are added.
		/// A usedCards of {5:2} gives [{ "cardID" : 5, "amount" : 2}], and an empty dictionary
		/// gives [].
		/// </summary>
		private string GetStatJSON(Dictionary<int, int> stat, string keyIdentifier, string valueIdentifier)
		{
			string json = string.Empty;
			foreach(KeyValuePair<int, int> kvp in stat)
			{
				json += "{ \"" + keyIdentifier +"\" : " + kvp.Key + ", \"" + valueIdentifier + "\" : " + kvp.Value + "},";    
			}
			if(json.Length > 0) 
			{
				json = "[" + json.Substring(0, json.Length-1)+ "]";
			}
			else
			{
				json = "[]";
			}
			return json;
		}

        public string UsedCardJSON 
        {
            get 
            {
				return GetStatJSON(usedCards, "cardID", "amount"); 
            }
        }
        public string UnitKillsJSON 
        {
            get 
            {
				return GetStatJSON(unitKills, "unitID", "amount");
            }
        }
        public string UnitDeathJSON 
        {
            get 
            {
				return GetStatJSON(unitDeaths, "unitID", "amount");
            }
        }
        #endregion
	}

    public class PerformanceStats : BaseData
    {
        public float minFPS;
        public float avgFPS;
        public float maxFPS;
        public int timeElapsed;
        public int numUnits;
        public string playerID;
    }

    public class MarketingStats : BaseData
    {
        public bool dataReceived;
        public int r;
        public string placement;
        public int c;
    }
}
