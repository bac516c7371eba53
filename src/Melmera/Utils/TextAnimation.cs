/*
 * Reveals a string or counts up to a number over a duration, with the Setup overload choosing the
 * mode. Each GetUpdatedText call adds the frame time and returns the text for the new progress.
 * Once progress reaches 1, it returns the full text.
 */
using UnityEngine;


namespace Melmera.Utils
{
    public class TextAnimation 
    {
		public bool isFinished = false;

        float elapsedTime = 0;

        private string text = string.Empty;

		private bool isCounter = false;

		private float duration = 0;

		private int countTo = 0;


		public bool ready = false;

		public void Setup(float duration, string text)
		{
			this.ready = true;
			elapsedTime = 0;
			countTo = 0;
			this.text = text;
			isCounter = false;
			this.duration = duration;
			isFinished = false;
		}

		/// <summary>
		/// Counter mode stores the final number as text, so completion returns it exactly.
		/// </summary>
		public void Setup(float duration, int countTo)
		{
			this.ready = true;
			elapsedTime = 0;
			this.countTo = countTo;
			this.text = countTo + string.Empty;
			isCounter = true;
			this.duration = duration;
			isFinished = false;
		}

        public string GetUpdatedText(float deltaTime)
        {
			if(duration > 0)
			{
				if(!isFinished)
				{
						elapsedTime += deltaTime;

						float progress = elapsedTime / duration;
						if(progress >= 1)
						{
							isFinished = true;
							return text;
						}
						else
						{
							if(isCounter)
							{
								// Rounds up, so countTo 200 at progress 0.26 gives 52.
								return Mathf.CeilToInt(countTo * progress) + string.Empty;
							}
							else 
							{
								int textLength = text.Length;
								// Rounding up shows at least one character on the first update.
								// For example, "Hello" at progress 0.3 gives "He".
								return text.Substring(0, Mathf.CeilToInt(textLength * progress));
							}
						}
				}
			}
			else
			{
				// A zero or negative duration, which is also the state before any Setup, returns
				// the stored text straight away.
				isFinished = true;
			}
			return text;
        }
    }
}
