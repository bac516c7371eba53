using TrueSync;
using UnityEngine;

/// <summary>
/// The helpers of Melmera.Utils.Utils, plus the engine-side ones the game code uses.
/// </summary>
public class Utils : Melmera.Utils.Utils
{
	/// <summary>
	/// Offset of the backend's clock from this device's, set when the server time arrives.
	/// </summary>
	public static long ServerTimeDiffInMilliseconds { get; set; }

	/// <summary>
	/// Frame-rate independence for per-frame easing: 1 at 60 frames per second.
	/// </summary>
	public static float TimeScale
	{
		get { return Time.deltaTime * 60f; }
	}

	public static Vector2 WorldToCanvasPoint(Vector3 worldPosition)
	{
		return RectTransformUtility.WorldToScreenPoint(Camera.main, worldPosition);
	}

	/// <summary>
	/// Labels exist only in the editor's scene view.
	/// </summary>
	public static void DrawGizmoString(string text, Vector3 worldPosition, Color color)
	{
	}

	/// <summary>
	/// value multiplied by itself exponent times; 1 for an exponent of 0 or less.
	/// </summary>
	public static FP Power(FP value, int exponent)
	{
		FP result = 1;
		for (int i = 0; i < exponent; i++)
		{
			result *= value;
		}
		return result;
	}
}
