/*
 * Locks and restores button interactivity during a tutorial, and maps tutorial step and action IDs
 * to the UI components that carry them. The component whose Start ran most recently becomes the
 * static Instance and takes a snapshot of the inspector-assigned menu buttons. Card views added
 * later through AddDynamicUIElement get TutorialUIElement components for matching menu steps, and
 * their buttons join a dynamic list. DeactivateUIElements saves each tracked button's interactable
 * flag in a shared dictionary before disabling it. RestoreUIElements reads those saved flags back,
 * so the two calls must be paired in that order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;

public class TutorialUIElementsList : MonoBehaviour
{
	/// <summary>
	/// Assigned in the inspector, then trimmed at start to entries that carry a Button.
	/// </summary>
	[SerializeField] private List<GameObject> menuUIElements;
	/// <summary>
	/// Stays null until the first AddDynamicUIElement or AddDynamicUIElements call, which is why
	/// every reader checks for null first.
	/// </summary>
	private List<GameObject> dynamicUIElements;
	private List<TutorialUIElement> tutorialUIElements;
	/// <summary>
	/// Holds the saved interactable flag for each menu and dynamic button. RestoreUIElements looks
	/// every tracked element up here, so an element without an entry throws KeyNotFoundException.
	/// </summary>
	private Dictionary<GameObject, bool> uiElementsActivityStates;
	private static TutorialUIElementsList instance;
	public TutorialUIElementsList()
	{
	}
	void Start()
	{
		// Start runs once per component, so this condition holds for each newly started component,
		// and that component replaces the static reference.
		if (instance == null || instance != this)
		{
			instance = this;
			InitializeInteractivityStates();
		}
	}
	void InitializeInteractivityStates()
	{
		// Changes the serialized list itself, so later loops can call GetComponent<Button>()
		// without a null check.
		menuUIElements.RemoveAll(e => !e.GetComponent<Button>());
		// Collects every TutorialUIElement on each kept object, including more than one per
		// object, into the list that GetTutorialUIElement searches.
		tutorialUIElements = menuUIElements.Where(e => e.GetComponent<TutorialUIElement>() != null).SelectMany(e => e.GetComponents<TutorialUIElement>()).ToList();
		// ToDictionary throws ArgumentException if the same GameObject appears twice in
		// menuUIElements.
		uiElementsActivityStates = menuUIElements.ToDictionary(e => e, f => f.GetComponent<Button>().interactable);


	}
	public static TutorialUIElementsList Instance
	{
		get
		{
			return instance;
		}
	}
	public TutorialUIElement GetTutorialUIElement(int stepID, int actionID)
	{
		// Returns the first component whose step and action both match, or null when none does.
		return tutorialUIElements.Find(e => e.TutorialStepID == stepID && e.TutorialActionID == actionID);
	}
	public void RegisterTutorialUIElement(TutorialUIElement newElement)
	{
	}
	public void DeactivateUIElements()
	{
		foreach (GameObject element in menuUIElements)
		{
			Button btn = element.GetComponent<Button>();
			// The flag is saved before the button is disabled. A second call before
			// RestoreUIElements would overwrite the saved flags with false.
			uiElementsActivityStates[element] = btn.interactable;
			btn.interactable = false;
		}
		if (dynamicUIElements != null)
		{
			// Card views can be destroyed before a lock too, so the same entries are pruned here.
			dynamicUIElements.RemoveAll(e => e == null || e.GetComponent<Button>() == null);
			foreach (GameObject element in dynamicUIElements)
			{
				Button btn = element.GetComponent<Button>();
				if (!btn.interactable)
				{
					Debug.Log(element.GetComponent<Button>().name);
					Debug.Log(element.name);
				}
				uiElementsActivityStates[element] = btn.interactable;
				btn.interactable = false;
			}
		}
	}
	public void RestoreUIElements()
	{
		foreach (GameObject element in menuUIElements)
		{
			Button btn = element.GetComponent<Button>();
			// Restores the flag saved by the last DeactivateUIElements call, or the flag taken at
			// initialisation.
			btn.interactable = uiElementsActivityStates[element];
		}

		if (dynamicUIElements != null)
		{
			dynamicUIElements.RemoveAll(e => e == null || e.GetComponent<Button>() == null);
			foreach (GameObject element in dynamicUIElements)
			{

				Button btn = element.GetComponent<Button>();
				// Elements added only through AddDynamicUIElements have no saved entry until
				// DeactivateUIElements has run.
				btn.interactable = uiElementsActivityStates[element];

			}
		}
	}
	public void AddDynamicUIElement(CardUIView cardUIView)
	{
		if (dynamicUIElements == null)
		{
			dynamicUIElements = new List<GameObject>();
		}

		// Needs Start to have run first, because tutorialUIElements and the state dictionary must
		// exist. Example: step 3 has action 1 with cardTypeID 5, and the view shows a type-5 card
		// in NONE mode with SELECT_CARD. A component tagged 3/1 is then attached to the card
		// itself.
		List<TutorialStep> tutorialSteps = TutorialController.Instance.GetMenuSteps();
		foreach (TutorialStep step in tutorialSteps)
		{
			foreach (TutorialAction action in step.TutorialActions)
			{
				if (action.cardTypeID >= 0 && cardUIView.AssignedCard.CardTypeID == action.cardTypeID)
				{
					switch (cardUIView.ShowActions)
					{
						case CardUIView.ActionMode.NONE:
							if (action.menuActionType == TutorialAction.MenuActionType.SELECT_CARD)
							{
								TutorialUIElement newElement = cardUIView.gameObject.AddComponent<TutorialUIElement>();
								newElement.TutorialStepID = step.stepID;
								newElement.TutorialActionID = action.actionID;
								tutorialUIElements.Add(newElement);
							}
							break;
						case CardUIView.ActionMode.ADD:
							// Uses the details button when it is active and falls back to the
							// upgrade button otherwise.
							Button collectionDetailsButton = cardUIView.detailsButton.gameObject.activeSelf ? cardUIView.detailsButton : cardUIView.upgradeButton;
							if (action.menuActionType == TutorialAction.MenuActionType.ADD_CARD)
							{
								TutorialUIElement newElement = cardUIView.addButton.gameObject.AddComponent<TutorialUIElement>();
								newElement.TutorialStepID = step.stepID;
								newElement.TutorialActionID = action.actionID;
								tutorialUIElements.Add(newElement);
							}
							else if (action.menuActionType == TutorialAction.MenuActionType.CARD_DETAILS)
							{
								TutorialUIElement newElement = collectionDetailsButton.gameObject.AddComponent<TutorialUIElement>();
								newElement.TutorialStepID = step.stepID;
								newElement.TutorialActionID = action.actionID;
								tutorialUIElements.Add(newElement);
							}
							if (!dynamicUIElements.Contains(cardUIView.addButton.gameObject))
							{
								dynamicUIElements.Add(cardUIView.addButton.gameObject);
							}
							if (!dynamicUIElements.Contains(collectionDetailsButton.gameObject))
							{
								dynamicUIElements.Add(collectionDetailsButton.gameObject);
							}
							// The ContainsKey guards keep the first flag recorded, so a card
							// registered again does not replace a saved state.
							if (!uiElementsActivityStates.ContainsKey(cardUIView.addButton.gameObject))
							{
								uiElementsActivityStates[cardUIView.addButton.gameObject] = cardUIView.addButton.interactable;
							}
							if (!uiElementsActivityStates.ContainsKey(collectionDetailsButton.gameObject))
							{
								uiElementsActivityStates[collectionDetailsButton.gameObject] = collectionDetailsButton.interactable;
							
							}
							break;

						case CardUIView.ActionMode.REMOVE:
							Button deckDetailsButton = cardUIView.detailsButton.gameObject.activeSelf ? cardUIView.detailsButton : cardUIView.upgradeButton;

							if (action.menuActionType == TutorialAction.MenuActionType.CARD_DETAILS)
							{
								TutorialUIElement newElement = deckDetailsButton.gameObject.AddComponent<TutorialUIElement>();
								newElement.TutorialStepID = step.stepID;
								newElement.TutorialActionID = action.actionID;
								tutorialUIElements.Add(newElement);
							}
							if (!dynamicUIElements.Contains(cardUIView.removeButton.gameObject))
							{
								dynamicUIElements.Add(cardUIView.removeButton.gameObject);
							}
							if (!dynamicUIElements.Contains(deckDetailsButton.gameObject))
							{
								dynamicUIElements.Add(deckDetailsButton.gameObject);
							}
							if (!uiElementsActivityStates.ContainsKey(cardUIView.removeButton.gameObject))
							{
								uiElementsActivityStates[cardUIView.removeButton.gameObject] = cardUIView.removeButton.interactable;
							}
							if (!uiElementsActivityStates.ContainsKey(deckDetailsButton.gameObject))
							{
								uiElementsActivityStates[deckDetailsButton.gameObject] = deckDetailsButton.interactable;

							}
							break;
					}
				}
			}

		}
		if (!dynamicUIElements.Contains(cardUIView.gameObject))
		{
			dynamicUIElements.Add(cardUIView.gameObject);
		}
		if (!uiElementsActivityStates.ContainsKey(cardUIView.gameObject))
		{
			// The card view must carry a Button here, or this line throws.
			uiElementsActivityStates[cardUIView.gameObject] = cardUIView.GetComponent<Button>().interactable;
		}
	}
	public void AddDynamicUIElements(List<GameObject> elements, bool reset = false)
	{
		if (dynamicUIElements == null || reset)
		{
			// Reset replaces the list with a copy of the given elements. Otherwise the elements
			// are appended without removing duplicates. No interactable flags are recorded either
			// way.
			dynamicUIElements = new List<GameObject>(elements);
		}
		else
		{
			dynamicUIElements.AddRange(elements);
		}
	}
	public void RemoveDynamicUIElements(List<GameObject> elements)
	{
		if (dynamicUIElements == null || dynamicUIElements.Count == 0)
		{
			Debug.Log("There are no dynamic UI elements to remove.");
			return;
		}
		foreach (GameObject el in elements)
		{
			// The components stay on the object and are only dropped from the lookup list.
			foreach (TutorialUIElement tutorialElement in el.GetComponents<TutorialUIElement>())
			{
				tutorialUIElements.Remove(tutorialElement);
			}
			dynamicUIElements.Remove(el);
			uiElementsActivityStates.Remove(el);
		}
	}
	public void ClearDynamicUIElements()
	{
		if (dynamicUIElements == null || dynamicUIElements.Count == 0)
		{
			Debug.Log("There are no dynamic UI elements to remove.");
			return;
		}
		// Only the saved flags and the dynamic list are cleared. Tutorial components added by
		// AddDynamicUIElement stay in the lookup list unless RemoveDynamicUIElements removes them.
		foreach (GameObject el in dynamicUIElements)
		{
			uiElementsActivityStates.Remove(el);
		}
		dynamicUIElements.Clear();
	}
}
