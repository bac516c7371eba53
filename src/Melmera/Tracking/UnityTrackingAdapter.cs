/*
 * Implements the tracking adapter interface by flattening a match entry into a string-keyed
 * dictionary. The dictionary has the same shape that TrackingController.SendMatchStats builds,
 * without stars and location.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melmera.Tracking
{
    public class UnityTrackingAdapter : ITrackingAdapter
    {
        public void SendMatchStats(TrackingEntry<MatchStatistics> entry)
        {       
            MatchStatistics matchStats = entry.Data;

            Dictionary<string, object> trackedData = new Dictionary<string, object>();

            trackedData["playerID"] = entry.PlayerID;

            trackedData["result"] = (int)matchStats.result;

            // Counts each card id in the deck, so [3, 3, 7] becomes deck_3 = 2 and deck_7 = 1;
            // playerDeck must be set.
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

            // Each used card id adds a used_<id> key holding its count.
            foreach (KeyValuePair<int, int> currentCardUsage in matchStats.usedCards)
            {
                trackedData["used_" + currentCardUsage.Key] = currentCardUsage.Value;
            }       
        }

    }
}
