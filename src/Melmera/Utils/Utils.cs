/*
 * Static helpers for destroying child objects and for formatting percentages, time spans and
 * millisecond Unix timestamps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Melmera.Utils
{
    public class Utils
    {
        public static void DestroyAllChildren(GameObject container) 
        {
            // Children are collected first and destroyed afterwards, so the transform is not
            // changed while it is being enumerated.
            List<GameObject> children = new List<GameObject>();
            
            foreach(Transform child in container.transform)
            {
                children.Add(child.gameObject);   
            }
            
            children.ForEach((child) => { GameObject.Destroy(child); });
        }

        public static string ToPercentage(float f)
        {
            // The P2 format multiplies by 100 with two decimals in the current culture, and a
            // period is appended, so 0.256 gives something like "25.60 %." depending on culture.
            return string.Format("{0:P2}.", f);
        }


        public static long GetUnixTimeStampFromDate(DateTime date)
        {
             // The epoch takes the date's own Kind and nothing is converted, so a local date gives
             // milliseconds from a local-time epoch; Timestamp below converts to UTC first.
             return (long)date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 
                                            date.Kind)).TotalMilliseconds;
        }

        public static string GetFormettedTimeSpan(TimeSpan ts)
        {
            // Shows the largest nonzero unit and every unit below it, each as two digits, so 1
            // hour 5 minutes 3 seconds gives "01h 05m 03s".
            if (ts.Days > 0)
            {
                return string.Format(
                    "{0:D2}d {1:D2}h {2:D2}m {3:D2}s",
                    ts.Days,
                    ts.Hours,
                    ts.Minutes,
                    ts.Seconds);
            }
            else if (ts.Hours > 0)
            {
                return string.Format(
                    "{0:D2}h {1:D2}m {2:D2}s",
                    ts.Hours,
                    ts.Minutes,
                    ts.Seconds);
            }
            else if (ts.Minutes > 0)
            {
                return string.Format(
                    "{0:D2}m {1:D2}s",
                    ts.Minutes,
                    ts.Seconds);
            }
            else
            {
                return string.Format("{0:D2}s", ts.Seconds);
            }
        }


        public static long Timestamp(DateTime time)
        {
            return (long)time.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0,
                                                                        DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static DateTime TimestampToDate(long timestamp, DateTimeKind dateTimeKind = DateTimeKind.Utc)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, dateTimeKind).AddMilliseconds(timestamp);
        }
    }
}
