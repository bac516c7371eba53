using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TutorialAction
{
    //in menus, use not the global network-identical action id, but the relative id beginning at 0
    public int actionID;

    public TutorialStep.StepTypes actionType;

    public enum MenuActionType
    {
        ADD_CARD, 			//	open the card container, drag@add to the deck
		CARD_DETAILS,		//	open the card container, click (it includes averything that's needed to open the container)
        SELECT_CARD, 		//	open the card container
        TAP_BUTTON,		//	tap the button (click)
    }
    public MenuActionType menuActionType;

    public PlayerCommandFactory.PLAYER_COMMAND_IDS playerCommandID;
    public List<TutorialPrerequisite> prerequisites;

    //instructiononly steps only show the screen after the conditions are all met
    public bool instructionOnly = false;

    [TextArea(3, 10)]
    public string[] textBefore;
    [TextArea(3, 10)]
    public string[] textAfter;

    /// <summary>
    /// A value of -1 means the field is unused for this action.
    /// </summary>
    public int cityID = -1;
    public int unitClassID = -1;

    public int cardTypeID = -1;

	public int connectionSource = -1;
	public int connectionTarget = -1;

	public int unlockedCardID = -1;
}
