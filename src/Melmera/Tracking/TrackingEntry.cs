/*
 * A generic serializable wrapper that pairs tracked data with a category, a player id and a
 * creation time. The fields are set only by the full constructor and are exposed read-only.
 */
using System;
using UnityEngine;

namespace Melmera.Tracking
{
	[Serializable]
    public class TrackingEntry <T>
	{
		#region TrackingEntry fields
		[SerializeField]
		[Tooltip("Creation date for the data entry")]
		private long creationDate;

		[SerializeField]
		[Tooltip("Data Category for the data entry")]
		private string category;

		[SerializeField]
		[Tooltip("player identifier who created this data entry")]
		private string playerID;

		[SerializeField]
		[Tooltip("data to be tracked")]
		private T data;
		#endregion

		#region TrackingEntry meyhods
		/// <summary>
		/// Leaves every field at its default, so CreationDate is 0 and the other values are null or
		/// default.
		/// </summary>
		public TrackingEntry() 
		{

		}

		public TrackingEntry(string playerID, string category, T data) 
		{
			this.playerID = playerID;
			this.category = category;
			this.data = data;
			// Milliseconds since the Unix epoch, taken from the current UTC time.
			this.creationDate = Utils.Utils.GetUnixTimeStampFromDate(DateTime.UtcNow);
		}
		#endregion

		#region TrackingEntry Getters Setters
		public long CreationDate
		{
			get { return creationDate; }
		}

		public string Category
		{
			get { return category; }
		}

		public string PlayerID
		{
			get { return playerID; }
		}

		public T Data
		{
			get { return data; }
		}
		#endregion
	}
}
