using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the tutorial: its steps on the tutorial maps and in the menu, each completed by its actions.
/// </summary>
public class TutorialController : MonoBehaviour
{
	private static TutorialController instance;

	private bool tutorialEnabled = false;

	public static TutorialController Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public bool TutorialEnabled
	{
		get { return tutorialEnabled; }
	}

	public int UnlockedCards { get; set; }

	public TutorialStep CurrentStep
	{
		get { throw new NotImplementedException("[tutorial] TutorialController.CurrentStep"); }
	}

	public int NumSteps
	{
		get { throw new NotImplementedException("[tutorial] TutorialController.NumSteps"); }
	}

	public List<TutorialStep> GetMenuSteps()
	{
		throw new NotImplementedException("[tutorial] TutorialController.GetMenuSteps");
	}

	public void EnableTutorial()
	{
		throw new NotImplementedException("[tutorial] TutorialController.EnableTutorial");
	}

	public void OnMapLoad()
	{
		throw new NotImplementedException("[tutorial] TutorialController.OnMapLoad");
	}

	/// <summary>
	/// Outside the tutorial a player's command completes nothing.
	/// </summary>
	public void OnPlayerAction(PlayerCommand command)
	{
		if (!tutorialEnabled)
		{
			return;
		}
		throw new NotImplementedException("[tutorial] TutorialController.OnPlayerAction");
	}

	public void OnTutorialActionCompleted()
	{
		throw new NotImplementedException("[tutorial] TutorialController.OnTutorialActionCompleted");
	}
}
