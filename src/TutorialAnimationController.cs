/*
 * Drives the tutorial's on-screen cues: a typewritten speech bubble, and a hand pointer that the
 * MoveHandPointer coroutine slides from handPointerFrom to handPointerTo. The Play... methods turn
 * cities, cards or UI elements into positions, set those two fields and start the coroutine;
 * StopHandPointerAnim ends it. Update works as a small state machine. While waitingForTutor it
 * waits for the text effect to finish, then shows the continue button. While animatingMenu it
 * keeps the pointer animator on and re-targets the menu element. Otherwise it turns that animator
 * off.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class TutorialAnimationController : MonoBehaviour
{
    /// <summary>
    /// Singleton reference; each Awake points it at the newest component.
    /// </summary>
    public static TutorialAnimationController instance;

    bool waitingForTutor = false;

    bool animatingMenu = false;
    TutorialUIElement currentlyAnimatedUIElement;

    //speeches are found in TutorialPanel

    Animator handPointerAnimator;

    private Vector3 handPointerFrom;
    private Vector3 handPointerTo;

    public void Awake()
    {
        // Whichever branch runs, the newest component becomes instance and the cached animator is
        // cleared, so Update fetches it again from the hand pointer.
        if (instance == null)
        {
            instance = this;
            handPointerAnimator = null;
        }
        else if (instance != this)
        {
            instance = this;
            handPointerAnimator = null;
        }

        waitingForTutor = false;
    }
    private void Update()
    {
        //find handpointer if not yet done
        if (TutorialPanel.Instance.HandPointer.activeSelf && handPointerAnimator == null)
        {
            handPointerAnimator = TutorialPanel.Instance.HandPointer.GetComponent<Animator>();
        }

        if (waitingForTutor)
        {
            //nothing done. but we are in blocking mode, so wait
            TypewritingEffect textfx = TutorialPanel.Instance.SpeechBubbleText.GetComponent<TypewritingEffect>();

            // Clearing waitingForTutor after showing the button makes this happen once per speech;
            // PlayTextAnimation sets the flag again.
            if (textfx.Finished())
            {
                //text has finished, show the continue button
                TutorialPanel.Instance.ShowContinueButton(true);
                waitingForTutor = false;
            }
        }
        else if (animatingMenu)
        {
            if (handPointerAnimator != null && !handPointerAnimator.enabled)
            {
                handPointerAnimator.enabled = true;
            }

            // Both ends are set to the element's rect centre in world space every frame, so the
            // running loop holds the pointer on the element and follows it if it moves.
            handPointerFrom = currentlyAnimatedUIElement.transform.TransformPoint(currentlyAnimatedUIElement.gameObject.GetComponent<RectTransform>().rect.center);
            handPointerTo = currentlyAnimatedUIElement.transform.TransformPoint(currentlyAnimatedUIElement.gameObject.GetComponent<RectTransform>().rect.center);
        }
        else
        {
            if (handPointerAnimator != null && handPointerAnimator.enabled) {
                handPointerAnimator.enabled = false;
            }
        }
    }


    /// <summary>
    /// Starts the fade-in only when that state is not already current, so a speech during a running
    /// fade-in does not restart it. It then types the text, hides the continue button and sets
    /// waitingForTutor so Update reveals the button once typing ends.
    /// </summary>
    public void PlayTextAnimation(string text)
    {   //play the text animation (for example, text appearing from the tutor)
        TutorialPanel.Instance.Panel.SetActive(true);

        Animator animator = TutorialPanel.Instance.GetComponent<Animator>();

        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("tutorial_speech_fadein"))
        {
            animator.SetBool("tutorial_speech_fadeout", false);
            animator.Play("tutorial_speech_fadein");
        }

        TypewritingEffect textfx = TutorialPanel.Instance.SpeechBubbleText.GetComponent<TypewritingEffect>();
        textfx.Play(text);

        waitingForTutor = true;

        TutorialPanel.Instance.ShowContinueButton(false);
    }

    public void PlayHideTutorAnim()
    {
        Animator animator = TutorialPanel.Instance.GetComponent<Animator>();

        // If the fade-in state is not current, the tutor is treated as already hidden: only the
        // continue button is hidden and the panel is left as it is.
        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("tutorial_speech_fadein"))
        {
            TutorialPanel.Instance.ShowContinueButton(false);
            return;
        }

        animator.SetBool("tutorial_speech_fadeout", true);
        animator.Play("tutorial_speech_fadeout");

        TutorialPanel.Instance.ShowContinueButton(false);

        TutorialPanel.Instance.Panel.SetActive(false);
    }

    public void PlayUnitCardAnimation(int unitClassID, int cityID)
    {
        City city = GameStateManager.GetMap().GetCityByID(cityID);
        PlayUnitCardAnimation(unitClassID, city);
    }

    public void PlayUnitCardAnimation(int unitClassID, City city)
    {
        IngameCardBehaviour foundCardView = null;
        // The target is the city's screen position from the main camera, while the start is the
        // card view's own transform position.
        Vector3 position = RectTransformUtility.WorldToScreenPoint(Camera.main, city.transform.position);

        CardContainerView containerView = TutorialPanel.Instance.CardContainer.GetComponent<CardContainerView>();

        foreach (IngameCardBehaviour cardView in containerView.cardViews)
        {
            // Only Production cards match, by unit class; the first match in container order wins,
            // and when nothing matches no pointer is shown.
            Production prod = cardView.assignedCard as Production;
            if (prod != null)
            {
                if (prod.UnitClassID == unitClassID)
                {
                    foundCardView = cardView;
                    break;
                }
            }
        }

        if (foundCardView != null)
        {
            this.handPointerFrom = foundCardView.transform.position;
            this.handPointerTo = position;
            StartCoroutine("MoveHandPointer");

            //show the hand pointer
            Animator animator = TutorialPanel.Instance.GetComponent<Animator>();
            animator.Play("tutorial_handpointer_fadeinout");
        }
    }

    public void PlayCardAnimation(int cardTypeID, int cityID)
    {
        City city = GameStateManager.GetMap().GetCityByID(cityID);
        PlayCardAnimation(cardTypeID, city);
    }

    public void PlayCardAnimation(int cardTypeID, City city)
    {
        IngameCardBehaviour foundCardView = null;
        Vector3 position = RectTransformUtility.WorldToScreenPoint(Camera.main, city.transform.position);

        CardContainerView containerView = TutorialPanel.Instance.CardContainer.GetComponent<CardContainerView>();

        foreach (IngameCardBehaviour cardView in containerView.cardViews)
        {
            // Cards match by card type alone; the first one wins, and when none matches no pointer
            // is shown.
            if (cardView.assignedCard.CardTypeID == cardTypeID)
            {
                foundCardView = cardView;
                break;
            }
        }

        if (foundCardView != null)
        {
            this.handPointerFrom = foundCardView.transform.position;
            this.handPointerTo = position;
            StartCoroutine("MoveHandPointer");

            //show the hand pointer
            Animator animator = TutorialPanel.Instance.GetComponent<Animator>();
            animator.Play("tutorial_handpointer_fadeinout");
        }
    }

    public void PlayMenuButtonAnimation(TutorialUIElement element)
    {
        animatingMenu = true;
        currentlyAnimatedUIElement = element;

        // The element's world-space rect centre is both start and end, so the pointer rests on the
        // button; Update keeps refreshing it while animatingMenu is set.
        Vector2 position = element.transform.TransformPoint(element.gameObject.GetComponent<RectTransform>().rect.center);

        PlayHandPointerAnim(position, position);
    }

	public void PlayCutConnectionAnim (int originCityID, int destinationCityID)
	{
		City originCity = GameStateManager.GetMap ().GetCityByID (originCityID);
		City destinationCity = GameStateManager.GetMap ().GetCityByID (destinationCityID);

		// When either city lookup yields null, no animation is played.
		if (originCity != null && destinationCity != null) {
			PlayCutConnectionAnim (originCity, destinationCity);
		}
	}

	public void PlayCutConnectionAnim (City origin, City destination)
	{
		Vector3 screenOrigin = RectTransformUtility.WorldToScreenPoint (Camera.main, origin.transform.position);
		Vector3 screenDestination = RectTransformUtility.WorldToScreenPoint (Camera.main, destination.transform.position);

		float ax = (screenOrigin.x + screenDestination.x) / 2;
		float ay = (screenOrigin.y + screenDestination.y) / 2;

		// Each end is the direction between the cities turned 90 degrees in the screen plane
		// (about Z) and scaled to 150 pixels, placed around the midpoint, so the swipe crosses
		// the connection line. Coincident cities give zero magnitude and a division by zero.
		Vector3 from = screenOrigin - screenDestination;
		from = Quaternion.Euler (0, 0, 90) * from;
		from = (from / from.magnitude) * 150;

		Vector3 to = screenDestination - screenOrigin;
		to = Quaternion.Euler (0, 0, 90) * to;
		to = (to / to.magnitude) * 150;

		// Example: origin (100,100) and destination (300,100) give midpoint (200,100). From
		// (-200,0) turns to (0,-200) and scales to (0,-150), giving a start at (200,-50). To
		// (200,0) becomes (0,150), giving an end at (200,250). The result is a vertical swipe
		// across the horizontal line.
		Vector3 pointerFrom = new Vector3(from.x + ax,from.y + ay);
		Vector3 pointerTo = new Vector3(to.x + ax,to.y + ay);
			
		PlayHandPointerAnim (pointerFrom, pointerTo);
	}

    public void PlayHandPointerAnim(int originCityID, int destinationCityID)
    {
        City originCity = GameStateManager.GetMap().GetCityByID(originCityID);
        City destinationCity = GameStateManager.GetMap().GetCityByID(destinationCityID);

        // Unknown city IDs are ignored, as in PlayCutConnectionAnim.
        if (originCity != null && destinationCity != null)
        {
            PlayHandPointerAnim(originCity, destinationCity);
        }
    }

	public void PlayHandPointerAnim(City origin, City destination)
	{
		Vector3 screenOrigin = RectTransformUtility.WorldToScreenPoint (Camera.main, origin.transform.position);
		Vector3 screenDestination = RectTransformUtility.WorldToScreenPoint (Camera.main, destination.transform.position);

		PlayHandPointerAnim (screenOrigin, screenDestination);
	}

    public void PlayHandPointerAnim(Vector3 start, Vector3 end) {
		// animatingMenu is left untouched here, so the flag PlayMenuButtonAnimation sets before
		// calling this survives.
		TutorialPanel.Instance.Panel.SetActive (false);

        //start the hand pointer animation
        Animator animator = TutorialPanel.Instance.GetComponent<Animator>();
        animator.SetBool("idle", false);
        animator.Play("tutorial_handpointer_fadeinout");

        this.handPointerFrom = start;
        this.handPointerTo = end;
        // Started by name so StopHandPointerAnim can stop it with StopCoroutine by the same
        // string; a loop still running from an earlier call is stopped first.
        StopCoroutine("MoveHandPointer");
        StartCoroutine("MoveHandPointer");
        
    }

    public void StopHandPointerAnim()
    {
        // Clearing animatingMenu lets Update switch the pointer animator off on the next frame;
        // the idle parameter is set on the panel animator.
        animatingMenu = false;
        StopCoroutine("MoveHandPointer");

        Animator animator = TutorialPanel.Instance.GetComponent<Animator>();
        animator.SetBool("idle", true);
    }

    public void StopCardAnimation()
    {
        StopHandPointerAnim();
    }

    private IEnumerator MoveHandPointer()
    {
        //shows a pointer moving from one object to another, restarting at the origin, in a loop until deactivated
        float duration = 2.0f;

        while (true) {
            TutorialPanel.Instance.HandPointer.transform.position = handPointerFrom;

            float time = 0;
            while (time < duration)
            {
                TutorialPanel.Instance.HandPointer.transform.position = Vector3.Lerp(handPointerFrom, handPointerTo, time / duration);
                // Yielding before adding deltaTime keeps the first frame of each pass exactly at
                // the start point.
                yield return 0;
                time += Time.deltaTime;
            }

            TutorialPanel.Instance.HandPointer.transform.position = handPointerTo;
        }
    }
}
