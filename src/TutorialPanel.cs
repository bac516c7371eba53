using System;
using UnityEngine;

/// <summary>
/// The tutor's panel: speech bubble, hand pointer, card container and continue button.
/// </summary>
public class TutorialPanel : MonoBehaviour
{
	private static TutorialPanel instance;

	public GameObject Panel;
	public GameObject HandPointer;
	public GameObject SpeechBubbleText;
	public GameObject CardContainer;

	public static TutorialPanel Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
	}

	public void ShowContinueButton(bool show)
	{
		throw new NotImplementedException("[tutorial] TutorialPanel.ShowContinueButton");
	}
}
