/*
 * Checks what the game posts to the tracking service by pointing HttpClient's default proxy at a
 * loopback TrackingServer, which records each document by index and type. The constructor installs
 * the proxy, and Dispose puts the old one back and stops the server, so each test reads only its
 * own posts. Host.Settle is called before records are read, so pending posts have arrived. The
 * last test stops the server to see failed posts saved in a prefs file and resent on the next
 * start.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Facebook.Unity;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using TrueSync;
using UnityEngine;
using Xunit;

/// <summary>Each test runs with the tracking server replacement on loopback, reached through the proxy setting.</summary>
public class TrackingTests : IDisposable
{
	private readonly TrackingServer server = new TrackingServer();
	/// <summary>
	/// The previous proxy is kept so Dispose can put it back.
	/// </summary>
	private readonly IWebProxy proxy = HttpClient.DefaultProxy;

	public TrackingTests()
	{
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.Port);
	}

	public void Dispose()
	{
		HttpClient.DefaultProxy = proxy;
		server.Dispose();
	}

	/// <summary>
	/// Waits for pending posts, then requires exactly one document of this index and type.
	/// </summary>
	private JObject Single(string index, string type)
	{
		Host.Settle();
		return JObject.Parse(server.Of(index, type).Single().Json);
	}

	/// <summary>
	/// Enters an arena of map 0 with the given number of room players, plays, then runs the clock
	/// out so the match ends and its posts go out.
	/// </summary>
	private static void PlayUntilTimeOut(int playerCount, int frames)
	{
		TestScene.EnterArena(0);
		PhotonNetwork.room.PlayerCount = playerCount;
		Engine.Frames(6 + frames);
		GameStateManager.instance.timeLeft = (FP)0.05;
		Engine.Frames(2);
		Host.Settle();
	}

	[Fact]
	public void PauseAndQuitPostTheSessionAndAFirstSessionItsSummary()
	{
		TestScene.StartMatch();

		Engine.Broadcast("OnApplicationPause", true);
		Assert.Equal("debug_user", (string)Single("firstsession", "firstsession")["playerID"]);
		Engine.Broadcast("OnApplicationQuit");
		Host.Settle();

		Assert.Equal(2, server.Of("session", "session").Count);
		Assert.Single(server.Of("firstsession", "firstsession"));
	}

	[Fact]
	public void FirstSessionMarksPostOnceEach()
	{
		TestScene.StartMenu();
		// Moving the session start back 31 seconds and then 60 more passes the 0.5 and then the 1
		// playtime mark, each posted once.
		SessionData.sessionStart -= 31 * 1000;
		Engine.Frames(3);
		SessionData.sessionStart -= 60 * 1000;
		Engine.Frames(3);
		Host.Settle();

		Assert.Equal(new[] { "0.5", "1" }, server.Of("firstsession", "firstsession").Select(d => (string)JObject.Parse(d.Json)["playtime"]).OrderBy(p => p));
	}

	[Fact]
	public void AMatchPostsPerformanceActivityAndAgainstAHumanItsStatistics()
	{
		PlayUntilTimeOut(2, 300);

		Assert.Single(server.Of("performance", "fps"));
		Assert.Single(server.Of("match", "PvP"));
		Assert.Equal("user-42", (string)JObject.Parse(server.Of("balancing", "match").Single().Json)["playerID"]);
		Assert.Single(server.Of("gamesceneload", "gamesceneload"));

		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// Under a culture that writes decimals with a comma, avgFPS must still arrive so that it
		// parses as 29.5.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
		try
		{
			Melmera.Tracking.TrackingController.Instance.SendPerformanceData(new Melmera.Tracking.PerformanceStats { avgFPS = 29.5f });
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
		Host.Settle();
		JObject fps = JObject.Parse(server.Of("performance", "fps")[1].Json);
		Assert.Equal(29.5, (double)fps["avgFPS"]);
		Assert.Equal("", (string)fps["playerID"]);
	}

	[Fact]
	public void AMatchAgainstTheAIPostsNoStatistics()
	{
		PlayUntilTimeOut(1, 2);

		Assert.Single(server.Of("match", "AI"));
		Assert.Empty(server.Of("balancing", "match"));
	}

	[Fact]
	public void LoginStepsArePosted()
	{
		TestScene.StartMenu();

		JObject loading = Single("loading", "loading");

		Assert.Equal("user-42", (string)loading["playerID"]);
		Assert.NotNull(loading["GAME_SPARKS_AVAILABLE"]);
		Assert.NotNull(loading["FB_INITIALIZED"]);
		Assert.NotNull(loading["GAME_SPARKS_DATA_FETCHING"]);
	}

	[Theory]
	[InlineData("{0}://playnow?r=12&placement=banner&c=3", 1)]
	[InlineData("{0}://elsewhere?r=12", 0)]
	public void ADeepLinkOfTheCampaignPatternPostsAMarketingInstall(string link, int posts)
	{
		// The deep-link scheme is read from the game's source, so the test follows whatever
		// pattern it declares.
		string source = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../src/GameSparksManager.cs"));
		string scheme = Regex.Match(source, @"string pattern = @""(\w+)://").Groups[1].Value;
		TestScene.LoadMenu();
		// Only a playnow link of that scheme counts as a campaign link, and its placement is
		// posted.
		FB.DeferredAppLink = string.Format(link, scheme);

		Engine.Frames(10);
		Host.Settle();

		Assert.Equal(posts, server.Of("marketing", "install").Count);
		if (posts > 0) Assert.Equal("banner", (string)JObject.Parse(server.Of("marketing", "install")[0].Json)["placement"]);
	}

	[Fact]
	public void RetentionIsPostedButNotTwiceOnTheSameDay()
	{
		TestScene.StartMenu();
		Host.Settle();
		Assert.Single(server.Of("activity", "retention"));
		long now = Melmera.Utils.Utils.Timestamp(DateTime.UtcNow);
		// An account created 84 hours ago and last seen an hour ago; processing it on the same day
		// must not post a second retention.
		var activity = JsonUtility.FromJson<PlayerActivityData>("{\"activity\":{\"creation\":" + (now - 84 * 3600000L) + ",\"lastSeen\":" + (now - 3600000L) + "}}");

		Melmera.Tracking.TrackingController.Instance.ProcessActivityData(activity);
		Host.Settle();

		Assert.Single(server.Of("activity", "retention"));
	}

	[Fact]
	public void FailedPostsAreSavedAndResentOnceAtTheNextStart()
	{
		// A fresh prefs path and a stopped server make the menu's posts fail, and two of them are
		// saved.
		string prefs = Path.GetTempFileName();
		File.Delete(prefs);
		server.Dispose();
		Host.Setup(false, null, prefs);
		Engine.LoadScene(Host.MenuScene);
		Engine.Frames(10);
		Host.Settle();
		int saved = PlayerPrefs.GetInt("failedTrackingRequests", 0);
		string[] failed = Enumerable.Range(1, saved).Select(i => PlayerPrefs.GetString("failedTrackingRequestData" + i)).ToArray();
		Assert.Equal(2, saved);

		// A new server on a new port; after the restart each saved request must arrive exactly
		// once and the saved count must fall to zero.
		using (var restarted = new TrackingServer())
		{
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + restarted.Port);
			Host.Setup(false, null, prefs);
			Engine.LoadScene(Host.MenuScene);
			Engine.Frames(10);
			Host.Settle();

			Assert.All(failed, json => Assert.Single(restarted.Documents, d => d.Json == json));
			Assert.Equal(0, PlayerPrefs.GetInt("failedTrackingRequests", 0));
		}
		File.Delete(prefs);
	}
}
