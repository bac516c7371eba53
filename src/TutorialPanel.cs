using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutor's panel: speech bubble, hand pointer, the card container it points into, and the
/// continue button that moves the tutorial on.
/// </summary>
public class TutorialPanel : MonoBehaviour
{
	private static TutorialPanel instance;

	public GameObject Panel;
	public GameObject HandPointer;
	public GameObject SpeechBubbleText;
	public GameObject CardContainer;
	public Button continueButton;

	public static TutorialPanel Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
		continueButton.onClick.AddListener(OnContinueClicked);
	}

	public void ShowContinueButton(bool show)
	{
		continueButton.gameObject.SetActive(show);
	}

	private void OnContinueClicked()
	{
		TutorialController.Instance.OnTutorialActionCompleted();
	}
}
