/*
 * Shows tutorial progress as an image fill, updated whenever the current step ID rises above the
 * last one seen. It hides its object once the tutorial is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialProgressUI : MonoBehaviour {

	[SerializeField]
	Image progressBarImage;

	static TutorialProgressUI instance;
	public static TutorialProgressUI Instance {
		get {
			return instance;
		}
	}

	int lastStep;

	public void Awake() {
		instance = this;
	}

	void Start ()
	{
		lastStep = -1;
	}
	
	// Update is called once per frame
    void Update()
    {
        if (!TutorialController.Instance.TutorialEnabled)
        {
            this.gameObject.SetActive(false);
        }

		if (lastStep < TutorialController.Instance.CurrentStep.stepID) {
			lastStep = TutorialController.Instance.CurrentStep.stepID;
			int stepCount = TutorialController.Instance.NumSteps;

			// Example: step ID 4 with 10 steps fills (4 + 1) / 10 = 0.5, which counts step IDs
			// from 0.
			progressBarImage.fillAmount = (float)(lastStep + 1) / stepCount;
		}

		
	}
}
