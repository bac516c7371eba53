/*
 * Keeps one timing entry for each login step type. Awake creates every entry up front, so
 * CompleteStep can index any step directly. Once all entries report success, the step durations
 * are sent to tracking one time only.
 */
using System.Collections.Generic;
using UnityEngine;
using Melmera.Tracking;

/// <summary>
/// Times the login steps, one LoginStepEntry each, and sends them to tracking once all are done.
/// </summary>
public class LoginTracker : MonoBehaviour
{
	public enum LoginStepType
	{
		GAME_SPARKS_AVAILABLE,
		FB_INITIALIZED,
		GAME_SPARKS_DATA_FETCHING
	}

	private static LoginTracker instance;

	private Dictionary<LoginStepType, LoginStepEntry> steps = new Dictionary<LoginStepType, LoginStepEntry>();
	private bool sent = false;

	public static LoginTracker Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
		foreach (LoginStepType type in System.Enum.GetValues(typeof(LoginStepType)))
		{
			steps[type] = new LoginStepEntry(type.ToString());
		}
	}

	public void CompleteStep(LoginStepType type)
	{
		steps[type].FinalizeStep();
		// Later calls still finalize their step but never send again.
		if (sent)
		{
			return;
		}
		// Any unfinished step stops the send until a later CompleteStep call.
		foreach (LoginStepEntry entry in steps.Values)
		{
			if (!entry.successful)
			{
				return;
			}
		}
		sent = true;

		Dictionary<string, object> loginData = new Dictionary<string, object>();
		foreach (LoginStepEntry entry in steps.Values)
		{
			loginData[entry.GetFieldNameForKibana()] = entry.duration;
		}
		TrackingController.Instance.SendLoadingProcessData(loginData);
	}
}
