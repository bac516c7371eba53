using System;
using UnityEngine;

/// <summary>
/// Writes a text into its UI Text letter by letter.
/// </summary>
public class TypewritingEffect : MonoBehaviour
{
	public void Play(string text)
	{
		throw new NotImplementedException("[tutorial] TypewritingEffect.Play");
	}

	public bool Finished()
	{
		throw new NotImplementedException("[tutorial] TypewritingEffect.Finished");
	}
}
