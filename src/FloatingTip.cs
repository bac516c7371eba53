using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short message that floats over the menu and goes away after a while.
/// </summary>
public class FloatingTip : MonoBehaviour
{
	private static FloatingTip prefab;

	public Text messageText;
	public float lifetime = 2f;

	void Awake()
	{
		// The scene's tip is the template; it stays hidden and copies of it are shown.
		if (prefab == null)
		{
			prefab = this;
			gameObject.SetActive(false);
		}
	}

	public static FloatingTip Create(string message)
	{
		FloatingTip tip = Instantiate(prefab);
		tip.transform.SetParent(prefab.transform.parent, false);
		tip.messageText.text = message;
		tip.gameObject.SetActive(true);
		Debug.Log("Tip: " + message);
		return tip;
	}

	void Update()
	{
		lifetime -= Time.deltaTime;
		if (lifetime <= 0)
		{
			Destroy(gameObject);
		}
	}
}
