/*
 * Tests the tutorial by driving a simulated engine. Each test seeds the backend's tutorial status,
 * loads the menu, steps frames until the game scene opens, then plays scripted input and checks
 * tutorial state, UI and backend messages. The helpers share static Host, Engine and TestScene
 * state, so StartTutorial or TestScene.LoadMenu runs before any input is played. Frame loops are
 * capped, so a scene that never switches fails an assertion instead of hanging.
 */
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	private static TutorialController Tutorial { get { return TutorialController.Instance; } }

	/// <summary>
	/// Writes nextStep into the seeded get_tutorial_status reply after Host.Setup loads the seed
	/// file, so a test can resume at a later step.
	/// </summary>
	private static void StartTutorial(int nextStep = 0)
	{
		Host.Setup(false, System.IO.Path.Combine(Host.DataDir, "tutorial-seed.json"));
		GameSparksBackend.Seed.scriptData["get_tutorial_status"]["tutorialStatus"]["nextStep"] = nextStep;
		Engine.LoadScene(Host.MenuScene);
		// Gives the menu at most 100 frames to switch to the game scene, then runs three more
		// frames.
		for (int i = 0; i < 100 && Engine.ActiveScene != Host.GameScene; i++)
		{
			Engine.Frame();
		}
		Engine.Frames(3);
	}

	/// <summary>Waits for the tutor's text to be written out, then presses continue.</summary>
	private static void Continue()
	{
		// Waits up to 60 frames for the button; if it never appears, the click is still played.
		for (int i = 0; i < 60 && !Host.Scene["ContinueButton"].activeInHierarchy; i++)
		{
			Engine.Frame();
		}
		TestScene.Play(1, "click ContinueButton");
	}

	/// <summary>
	/// Clicks three messages, places Riflemen on Alpha, clicks two more, then drags Alpha to Bravo;
	/// the next test shows this sequence ends on step 2.
	/// </summary>
	private static void FinishFirstTwoSteps()
	{
		Continue();
		Continue();
		Continue();
		TestScene.Play(2, "drag-card Riflemen Alpha");
		Continue();
		Continue();
		TestScene.Play(2, "press Alpha", "move Bravo", "release Bravo");
	}

	[Fact]
	public void TheTutorialMatchStartsWithItsDeckInOrderHalvedCitiesAndAWeakAI()
	{
		StartTutorial();

		Assert.True(Tutorial.TutorialEnabled);
		Assert.Equal(0, Tutorial.CurrentStep.stepID);
		// The hand must be card types 1, 4, 9 in exactly this order.
		Assert.Equal(new[] { 1, 4, 9 }, TestScene.Local.Hand.Select(c => c.CardTypeID));
		Assert.Equal(3, Tutorial.UnlockedCards);
		Assert.Equal(50, GameStateManager.GetMap().GetCityByID(21).MaxHitpoints.AsInt());
		Assert.Equal(AiActionsController.AIDifficulty.TUTORIAL_EASY, ((AiActionsController)InputController.instance.opponentPlayerController).Difficulty);
		Assert.True(GameStateManager.instance.IsPaused);

		Continue();
		Continue();
		Continue();
		Unit aiUnit = null;
		for (int i = 0; i < 300 && aiUnit == null; i++)
		{
			Engine.Frame();
			aiUnit = GameStateManager.GetMap().Units.FirstOrDefault(u => u.OwnerID == 2);
		}
		// The AI's first unit, found within 300 frames, must start at a quarter of its HitPoints,
		// to three decimals.
		Assert.Equal((aiUnit.HitPoints / 4).AsFloat(), aiUnit.CurrentHitPoints.AsFloat(), 3);
	}

	[Fact]
	public void AStepCompletesOnlyThroughItsOwnActionAndUnlocksItsCard()
	{
		StartTutorial();
		Continue();
		Continue();
		Continue();

		// Highway is the wrong card for step 1, so the step stays at 1 and card type 3 stays
		// locked.
		TestScene.Play(2, "drag-card Highway Alpha");
		Assert.Equal(1, Tutorial.CurrentStep.stepID);
		Assert.DoesNotContain(TestScene.Local.Hand, c => c.CardTypeID == 3);

		TestScene.Play(2, "drag-card Riflemen Alpha");
		Assert.Contains(TestScene.Local.Hand, c => c.CardTypeID == 3);
		Continue();
		Continue();
		TestScene.Play(2, "press Alpha", "move Bravo", "release Bravo");
		Assert.Equal(2, Tutorial.CurrentStep.stepID);
		Assert.Equal(3f / 4, Host.Get<TutorialProgressUI>("TutorialProgress").GetComponentInChildren<UnityEngine.UI.Image>().fillAmount, 3);
	}

	[Fact]
	public void ATutorialStoppedAtAGameStepGoesOnAtThatStep()
	{
		StartTutorial(1);

		Assert.Equal(1, Tutorial.CurrentStep.stepID);
		Continue();
		TestScene.Play(2, "drag-card Riflemen Alpha");
		Assert.Contains(TestScene.Local.Hand, c => c.CardTypeID == 3);
	}

	[Fact]
	public void APrerequisiteHoldsItsStepUntilItIsTrueAndTheStepEndGivesItsRewards()
	{
		StartTutorial();
		FinishFirstTwoSteps();
		Engine.Frames(20);
		// The panel stays hidden while step 2's prerequisite is false; giving city 22 to owner 1
		// makes it true.
		Assert.False(Host.Scene["TutorialPanel.Panel"].activeSelf);

		GameStateManager.GetMap().GetCityByID(22).ChangeOwner(1);
		Continue();
		Transform pointer = TutorialPanel.Instance.HandPointer.transform;
		Vector3 start = pointer.position;
		Engine.Frame();
		Vector2 alpha = RectTransformUtility.WorldToScreenPoint(Camera.main, TestScene.City("Alpha").transform.position);
		Vector2 bravo = RectTransformUtility.WorldToScreenPoint(Camera.main, TestScene.City("Bravo").transform.position);
		// Over one frame the pointer must move perpendicular to the Alpha-to-Bravo screen line, so
		// the dot product is 0 within three decimals.
		Vector3 swipe = (pointer.position - start).normalized;
		Assert.Equal(0, swipe.x * (bravo.x - alpha.x) + swipe.y * (bravo.y - alpha.y), 3);
		TestScene.Play(2, "press segment:100:1", "release segment:100:1");

		// Ending step 2 sends each reward once and saves nextStep 3 unfinished; the game then
		// returns to the menu.
		Assert.Equal(1, TestScene.Sent("credit_currency {\"currencyShortCode\":\"soft_currency\",\"amount\":20,\"reason\":\"tutorial\"}"));
		Assert.Equal(1, TestScene.Sent("award_xp {\"amount\":5}"));
		Assert.Contains(GameSparksBackend.Sent, l => l.StartsWith("add_card {\"shortCode\":\"2\""));
		Assert.Equal(1, TestScene.Sent("update_tutorial_status {\"nextStep\":3,\"hasFinished\":0}"));
		Assert.Equal(Host.MenuScene, Engine.ActiveScene);
	}

	[Fact]
	public void TheMenuStepLocksTheOtherButtonsAndItsClickEndsTheTutorial()
	{
		TestScene.LoadMenu();
		// Replacing the reply with nextStep 3 and hasFinished 0 starts the tutorial at the menu
		// step; twelve frames pass before TutorialEnabled is checked.
		GameSparksBackend.Seed.scriptData["get_tutorial_status"] = JObject.Parse("{\"tutorialStatus\":{\"hasFinished\":0,\"nextStep\":3}}");
		Engine.Frames(12);
		Assert.True(Tutorial.TutorialEnabled);
		CardUIView[] views = Host.Scene["Collection"].GetComponentsInChildren<CardUIView>();
		// views[0] is registered and then destroyed before the step runs, so the step must cope
		// with a registered element whose object is gone.
		TutorialUIElementsList.Instance.AddDynamicUIElement(views[0]);
		Object.Destroy(views[0].gameObject);
		Engine.Frame();
		Continue();

		// During the step only OpenPackButton stays interactable, and clicking it finishes the
		// tutorial both locally and on the backend.
		Assert.False(Host.Get<UnityEngine.UI.Button>("OpenGiftButton").interactable);
		Assert.True(Host.Get<UnityEngine.UI.Button>("OpenPackButton").interactable);
		TestScene.Play(1, "click OpenPackButton");

		Assert.False(Tutorial.TutorialEnabled);
		Assert.True(Host.Get<UnityEngine.UI.Button>("OpenGiftButton").interactable);
		Assert.Equal(1, PlayerPrefs.GetInt("tutorialFinished"));
		Assert.Equal(1, TestScene.Sent("update_tutorial_status {\"nextStep\":3,\"hasFinished\":1}"));

		// Adds ADD_CARD actions 7 and 8 for views[1]'s card to the first menu step. Registering
		// views[1] makes action 8 resolvable, and removing its addButton makes it resolve to null
		// again.
		TutorialStep step = Tutorial.GetMenuSteps()[0];
		foreach (int actionID in new[] { 7, 8 })
		{
			step.TutorialActions.Add(new TutorialAction { actionID = actionID, cardTypeID = views[1].AssignedCard.CardTypeID, menuActionType = TutorialAction.MenuActionType.ADD_CARD });
		}
		TutorialUIElementsList.Instance.AddDynamicUIElement(views[1]);
		Assert.NotNull(TutorialUIElementsList.Instance.GetTutorialUIElement(step.stepID, 8));
		TutorialUIElementsList.Instance.RemoveDynamicUIElements(new System.Collections.Generic.List<GameObject> { views[1].addButton.gameObject });
		Assert.Null(TutorialUIElementsList.Instance.GetTutorialUIElement(step.stepID, 8));
	}
}
