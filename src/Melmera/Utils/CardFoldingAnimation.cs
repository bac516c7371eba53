/*
 * A frame-driven fold of a GameObject's horizontal scale. Setup stores the card, its starting
 * scale, a delay and a duration. Each Update call with the frame time then moves scale.x toward
 * zero, or when reversed from zero toward targetScale, while y and z stay at their original
 * values.
 */
using UnityEngine;


namespace Melmera.Utils
{
    public class CardFoldingAnimation 
    {
		public bool isFinished = false;

        float elapsedTime = 0;

		private bool isCounter = false;

		private float duration = 0;

		private float delay = 0;

		private int countTo = 0;

		public bool ready = false;
		public GameObject card;
		public Vector3 originalScale;
		public bool reversed = false;
		public float targetScale;

		// Use this for initialization
		public void Setup (float delay, float duration, GameObject card, bool reversed, float targetScale)
		{
            this.card = card;
            this.originalScale = card.transform.localScale;
			this.ready = true;
			elapsedTime = 0;
			countTo = 0;
			isCounter = false;
			this.duration = duration;
			this.delay = delay;
			isFinished = false;
			this.reversed = reversed;
			this.targetScale = targetScale;
		}

        /// <summary>
        /// Does nothing before Setup. Time left over when the delay runs out is not carried
        /// forward, so with a delay of 0.1 and frames of 0.06 the fold starts on the third call.
        /// </summary>
        public void Update(float deltaTime)
        {
			if(!ready)
				return;

			if(delay > 0)
			{
				delay -= deltaTime;
				return;
			}

			// A zero or negative duration finishes at once without changing the scale.
			if(duration > 0)
			{
				if(!isFinished)
				{
						elapsedTime += deltaTime;

						// For example, with duration 0.5 and elapsedTime 0.25, progress is 0.5
						// and a non-reversed card is at half its original width.
						float progress = elapsedTime / duration;
						if(progress >= 1)
						{
							// At the end, a normal fold leaves x at 0 and a reversed one leaves it
							// at targetScale.
							float coefficient = reversed ? 1 : 0;

							card.transform.localScale = new Vector3(coefficient * (reversed ? targetScale : originalScale.x), originalScale.y, originalScale.z);
							
							isFinished = true;
						}
						else
						{
							float coefficient = reversed ? progress : 1 - progress;

							card.transform.localScale = new Vector3(coefficient * (reversed ? targetScale : originalScale.x), originalScale.y, originalScale.z);

						}
				}
			}
			else
			{
				isFinished = true;
			}
        }
    }
}
