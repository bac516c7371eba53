using System;
using UnityEngine;

/// <summary>
/// A short message that floats over the menu and fades away.
/// </summary>
public class FloatingTip : MonoBehaviour
{
	public static FloatingTip Create(string message)
	{
		throw new NotImplementedException("[menu] FloatingTip.Create");
	}
}
