using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TutorialStep
{
	
	public enum StepTypes
	{
		GAME,
		MENU
	}

	public int stepID;

	public int mapID;

	[SerializeField]
	List<TutorialGift> giftedCards;

	public int nextStepID;
	/// <summary>
	/// nextStepID must always be set; nextMapID only when returning to a game after a cutscene.
	/// </summary>
	public int nextMapID;			//nextStep is mandatory. nextMap will only be set if we return to the game after a cutscene

	//we don't need map transition since it's always done on the first action

    public bool disableAI;										//disables the AI for this step only (it will be enabled again on the next step automatically)

	//for menu steps
	public int softCurrencyReward;
	public int xpReward;

	public List<TutorialAction> TutorialActions {
		get {
			return tutorialActions;
		}
	}

    public List<TutorialGift> GiftedCards {
        get {
            return giftedCards;
        }
    }

    [SerializeField]
	List<TutorialAction>	tutorialActions;

	public StepTypes StepType
	{
		get {
			// Any map id of 0 or more marks a game step; negative ids mark menu steps.
			if (mapID >= 0) {
				return StepTypes.GAME;
			}
			else {
				return StepTypes.MENU;
			}
		}
	}
}
