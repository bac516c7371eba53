/*
 * Play clears the Text and times a TextAnimation at letterDuration per letter; each Update then
 * writes the animation's current text until it reports finished.
 */
using UnityEngine;
using UnityEngine.UI;
using Melmera.Utils;

/// <summary>
/// Writes a text into its UI Text letter by letter.
/// </summary>
public class TypewritingEffect : MonoBehaviour
{
	[Tooltip("seconds per letter")]
	public float letterDuration = 0.03f;

	private TextAnimation textAnimation = new TextAnimation();

	public void Play(string text)
	{
		// A 20-letter text at 0.03 s per letter takes 0.6 s.
		textAnimation.Setup(text.Length * letterDuration, text);
		GetComponent<Text>().text = string.Empty;
	}

	public bool Finished()
	{
		return textAnimation.isFinished;
	}

	void Update()
	{
		if (textAnimation.ready && !textAnimation.isFinished)
		{
			GetComponent<Text>().text = textAnimation.GetUpdatedText(Time.deltaTime);
		}
	}
}
