// Stand-in for the GameSparks backend SDK: no server. Each request answers on the next frame from a
// seed the host loads (account, ScriptData per event key, leaderboard rows), answers {} for an event
// it has no seed for, fails the events the host names, and prints one line per request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameSparks.Core
{
	public static class GS
	{
		public static Action<bool> GameSparksAvailable;
		public static bool Available { get { return GameSparksBackend.Seed.available; } }
		public static bool Authenticated { get; internal set; }
		public static void Reset() { Authenticated = false; }
	}

	/// <summary>What the stand-in answers with; the host loads it from a seed file.</summary>
	public static class GameSparksBackend
	{
		public class Account
		{
			public string displayName = "Player";
			public string userId = "user-1";
			public string country = "DE";
			public bool newPlayer;
		}

		public class LeaderboardRow
		{
			public long rank;
			public string userName;
			public Dictionary<string, object> data = new Dictionary<string, object>();
		}

		public class SeedData
		{
			public bool available = true;
			public bool authenticated;
			public Account account = new Account();
			public Dictionary<string, JObject> scriptData = new Dictionary<string, JObject>();
			public List<LeaderboardRow> leaderboard = new List<LeaderboardRow>();
			public List<string> failing = new List<string>();
		}

		public static SeedData Seed = new SeedData();
		public static readonly List<string> Sent = new List<string>();

		public static void Load(string json)
		{
			Seed = JsonConvert.DeserializeObject<SeedData>(json);
			GS.Authenticated = Seed.authenticated;
			Sent.Clear();
		}

		internal static void Log(string line)
		{
			Sent.Add(line);
			Debug.Log("[GameSparks] " + line);
		}
	}

	public class GSData
	{
		private readonly JObject data;

		public GSData(JObject data) { this.data = data ?? new JObject(); }

		public string JSON { get { return data.ToString(Formatting.None); } }

		public long? GetNumber(string key)
		{
			JToken t = data[key];
			return t == null || t.Type == JTokenType.Null ? (long?)null : t.Value<long>();
		}

		public string GetString(string key) { return data[key]?.ToString(); }

		public bool? GetBoolean(string key)
		{
			JToken t = data[key];
			return t == null || t.Type == JTokenType.Null ? (bool?)null : t.Value<bool>();
		}
	}

	public class GSEnumerable<T> : IEnumerable<T>
	{
		private readonly List<T> items;
		public GSEnumerable(IEnumerable<T> items) { this.items = items.ToList(); }
		public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}

	public class GSTypedResponse
	{
		public GSData Errors { get; internal set; }
		public GSData ScriptData { get; internal set; }
		public bool HasErrors { get { return Errors != null; } }
	}

	public abstract class GSTypedRequest<TReq, TResp> where TReq : GSTypedRequest<TReq, TResp> where TResp : GSTypedResponse, new()
	{
		protected readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

		protected abstract string Key { get; }

		protected virtual void Fill(TResp response) { }

		/// <summary>
		/// Nothing leaves the process in this stub: the answer is built from the seed and delivered
		/// on the next frame, unlike GameSparks, which sends the request to its server and calls
		/// back when the server replies.
		/// </summary>
		public void Send(Action<TResp> callback)
		{
			string key = Key;
			GameSparksBackend.Log(key + (attributes.Count == 0 ? "" : " " + JsonConvert.SerializeObject(attributes)));
			var response = new TResp();
			if (GameSparksBackend.Seed.failing.Contains(key))
			{
				response.Errors = new GSData(new JObject { ["error"] = key + " failed" });
			}
			else
			{
				// Attributes set on the request only reach the log line here, so a key's seeded
				// ScriptData comes back whatever they hold, unlike GameSparks, where the
				// server-side handling of the request receives them.
				GameSparksBackend.Seed.scriptData.TryGetValue(key, out JObject data);
				response.ScriptData = new GSData((JObject)data?.DeepClone());
				Fill(response);
			}
			Engine.NextFrame(() => callback?.Invoke(response));
		}
	}
}

namespace GameSparks.Api.Responses
{
	using GameSparks.Core;

	public class LogEventResponse : GSTypedResponse { }

	public class AuthenticationResponse : GSTypedResponse
	{
		public bool? NewPlayer { get; internal set; }
	}

	public class ChangeUserDetailsResponse : GSTypedResponse { }

	public class AccountDetailsResponse : GSTypedResponse
	{
		public class _Location
		{
			public string Country { get; internal set; }
		}

		public string DisplayName { get; internal set; }
		public string UserId { get; internal set; }
		public _Location Location { get; internal set; }
	}

	public class LeaderboardDataResponse : GSTypedResponse
	{
		public class _LeaderboardData
		{
			public long? Rank { get; internal set; }
			public string UserName { get; internal set; }
			public IDictionary<string, object> JSONData { get; internal set; }
		}

		public GSEnumerable<_LeaderboardData> Data { get; internal set; }
	}
}

namespace GameSparks.Api.Requests
{
	using GameSparks.Api.Responses;
	using GameSparks.Core;

	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		private string eventKey;

		protected override string Key { get { return eventKey; } }

		public LogEventRequest SetEventKey(string key)
		{
			eventKey = key;
			return this;
		}

		public LogEventRequest SetEventAttribute(string name, long value)
		{
			attributes[name] = value;
			return this;
		}

		public LogEventRequest SetEventAttribute(string name, string value)
		{
			attributes[name] = value;
			return this;
		}
	}

	public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
	{
		protected override string Key { get { return "DeviceAuthenticationRequest"; } }

		protected override void Fill(AuthenticationResponse response)
		{
			response.NewPlayer = GameSparksBackend.Seed.account.newPlayer;
			GS.Authenticated = true;
		}
	}

	public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
	{
		protected override string Key { get { return "ChangeUserDetailsRequest"; } }

		protected override void Fill(ChangeUserDetailsResponse response)
		{
			GameSparksBackend.Seed.account.displayName = (string)attributes["displayName"];
		}

		public ChangeUserDetailsRequest SetDisplayName(string displayName)
		{
			attributes["displayName"] = displayName;
			return this;
		}
	}

	public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
	{
		protected override string Key { get { return "AccountDetailsRequest"; } }

		protected override void Fill(AccountDetailsResponse response)
		{
			var account = GameSparksBackend.Seed.account;
			response.DisplayName = account.displayName;
			response.UserId = account.userId;
			response.Location = new AccountDetailsResponse._Location { Country = account.country };
		}
	}

	public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
	{
		protected override string Key { get { return "LeaderboardDataRequest"; } }

		/// <summary>
		/// The leaderboard short code is ignored in this stub, so every request reads the one
		/// seeded list, unlike GameSparks, which returns the leaderboard that the short code names.
		/// </summary>
		protected override void Fill(LeaderboardDataResponse response)
		{
			long count = attributes.TryGetValue("entryCount", out object c) ? (long)c : long.MaxValue;
			response.Data = new GSEnumerable<LeaderboardDataResponse._LeaderboardData>(GameSparksBackend.Seed.leaderboard
				.Take((int)Math.Min(count, int.MaxValue))
				.Select(row => new LeaderboardDataResponse._LeaderboardData { Rank = row.rank, UserName = row.userName, JSONData = row.data }));
		}

		public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode)
		{
			attributes["leaderboardShortCode"] = shortCode;
			return this;
		}

		public LeaderboardDataRequest SetEntryCount(long entryCount)
		{
			attributes["entryCount"] = entryCount;
			return this;
		}
	}
}
