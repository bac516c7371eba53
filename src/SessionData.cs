/*
 * Holds session-wide login and timing state in static fields. The On... methods stamp start times,
 * using Time.realtimeSinceStartup for menu, scene and opponent waits, so readers subtract these
 * from later realtime readings.
 */
using UnityEngine;

using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

using GameSparks.Core;

public static class SessionData {

	public static bool firstSession;

	public static 	long sessionStart;

	private static 	double 	tutorialCompletionLength;
	public static 	bool 	hasLoggedIn;

	public static 	bool waitingForScene;

	private static float menuLoadStart;
	public static float MenuLoadStart {
		get {
			return menuLoadStart;
		}
	}

	private static float sceneLoadStart;
	public static float SceneLoadStart {
		get {
			return sceneLoadStart;
		}
	}

	private static float waitForOpponentStart;
	public static float WaitForOpponentStart {
		get {
			return waitForOpponentStart;
		}
	}

	private static long matchSearchStart;

	public static void OnTutorialCompleted() {
		// sessionStart is read as milliseconds since the Unix epoch in UTC; for example, a session
		// that began 90,000 ms before this call gives a TutorialCompletionLength of 90 seconds.
		DateTime sessionStartDT = new System.DateTime(1970,1,1,0,0,0, DateTimeKind.Utc);
		sessionStartDT = sessionStartDT.AddMilliseconds (SessionData.sessionStart);

		tutorialCompletionLength = DateTime.UtcNow.Subtract (sessionStartDT).TotalSeconds;
	}

	public static double TutorialCompletionLength {
		get {
			return tutorialCompletionLength;
		}
	}

	public static void OnSceneLoadStart() {
		sceneLoadStart = Time.realtimeSinceStartup;
	}

	public static void OnWaitForOpponentStart() {
		waitForOpponentStart = Time.realtimeSinceStartup;
	}

	public static void OnMatchSearchStarted() {
		matchSearchStart = Utils.Timestamp (DateTime.UtcNow);
	}

	public static void OnMenuLoadStart() {
		menuLoadStart = Time.realtimeSinceStartup;
		// Marks that a scene load is pending alongside the menu-load start time.
		SessionData.waitingForScene = true;
	}





}
