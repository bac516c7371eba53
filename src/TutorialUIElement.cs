/*
 * Ties a UI element to a tutorial step and action. Activate makes its Button interactable and
 * hooks OnClick, which reports the current tutorial action as completed. Deactivate unhooks it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialUIElement : MonoBehaviour {

    [SerializeField]
    int tutorialStepID;

    [SerializeField]
    int tutorialActionID;

    private bool active = false;
    private bool registered = false;

    void Start () {

	}

    public void OnClick()
    {//basically what is supposed to happen if:
        //highlight unit card(e) and click

        Debug.Log("step: " + this.tutorialStepID + " act: " + this.tutorialActionID);

        // The click completes the controller's current action; this element's step and action IDs
        // are only logged, not compared.
        TutorialController.Instance.OnTutorialActionCompleted();

    }

	void Update ()
    {
        if(TutorialController.Instance==null || !TutorialController.Instance.TutorialEnabled)
        {
            return;
        }

        if(TutorialController.Instance.CurrentStep.stepID != tutorialStepID)
        {
            return;
        }
    }

    public void Activate()
    {
        // The active flag keeps repeated Activate calls from adding the listener twice; without a
        // Button the element is still marked active.
        if (active)
        {
            return;
        }

        active = true;

        Button button = GetComponent<Button>();
        if (button == null) {
            return;
        }

        button.interactable = true;
        button.onClick.AddListener(this.OnClick);
    }
    public int TutorialStepID {
        get {
            return this.tutorialStepID;
        }

		set {
			tutorialStepID = value;
		}
    }
    public int TutorialActionID {
        get {
            return this.tutorialActionID;
        }

		set {
			tutorialActionID = value;
		}
    }
    public bool Active {
        get {
            return this.active;
        }
    }

    public void Deactivate()
    {
        if (!active)
        {
            return;
        }

        active = false;

        Button button = GetComponent<Button>();
        if (button == null) {
            return;
        }

        // Removes the click listener but leaves the button interactable.
        button.onClick.RemoveListener(this.OnClick);
    }
}
