// Stand-in for UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems and
// UnityEngine.SceneManagement: plain components holding what the game writes; the host clicks buttons.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	/// <summary>Listeners added at run time belong to this object only: a copy of its owner starts with none.</summary>
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized]
		private readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		/// <summary>A listener's exception is logged and the next listener still runs.</summary>
		public void Invoke()
		{
			foreach (UnityAction a in listeners.ToArray())
			{
				try
				{
					a();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : Events.UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		/// <summary>What a tap does: the listeners run when the button is active and interactable.</summary>
		public bool Click()
		{
			if (destroyed || !interactable || !enabled || !gameObject.activeInHierarchy) return false;
			onClick.Invoke();
			return true;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
	}

	public interface IDropHandler
	{
		void OnDrop(PointerEventData eventData);
	}

	public interface IBeginDragHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public class EventSystem : Behaviour
	{
		public static EventSystem current
		{
			get
			{
				EventSystem[] all = FindObjectsOfType<EventSystem>();
				return all.Length > 0 ? all[0] : null;
			}
		}

		public bool IsPointerOverGameObject() { return false; }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
	}
}
