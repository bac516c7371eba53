// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, ScriptableObject): a plain host, not the engine. Engine.cs runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public string name { get; set; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public override bool Equals(object other) { return ReferenceEquals(this, other); }

		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		public override string ToString() { return name; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T clone = (T)Engine.Clone(original, null);
			Transform t = clone is GameObject g ? g.transform : ((Component)(Object)clone).transform;
			t.position = position;
			t.rotation = rotation;
			return clone;
		}

		/// <summary>
		/// worldPositionStays is ignored here, unlike Unity, which uses it to keep or reset the
		/// world position.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Engine.Clone(original, parent);
		}

		public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.pendingDestroy.Add(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (go is T self) found.Add(self);
				foreach (Component c in go.components)
				{
					if (c is T t && !c.destroyed && (!(c is Behaviour b) || b.enabled)) found.Add(t);
				}
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isPrefab;
		internal bool keepOnLoad;
		private bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			isPrefab = Engine.MakingPrefabs;
			AddComponent<Transform>();
			if (!isPrefab) Engine.objects.Add(this);
		}

		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			isPrefab = prefab;
			if (!isPrefab) Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			if (isPrefab || Engine.loading) return;
			if (value)
			{
				Engine.Awaken(this);
			}
			else
			{
				Engine.SendToHierarchy(this, "OnDisable");
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) && !(components[0] is RectTransform))
			{
				// A RectTransform takes the place of the plain Transform, as in the engine.
				Transform old = transform;
				var rect = new RectTransform { gameObject = this, name = name, localPosition = old.localPosition, localScale = old.localScale, rotation = old.rotation };
				components[0] = rect;
				rect.AdoptFrom(old);
				return rect;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			c.name = name;
			Engine.FillSerialized(c, 0);
			components.Add(c);
			if (!isPrefab && !Engine.loading && activeInHierarchy) Engine.Awaken(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed) return t;
			}
			return default(T);
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }

		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, list, includeInactive, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		private static void Collect<T>(GameObject go, List<T> list, bool includeInactive, bool top)
		{
			if (go.destroyed || (!includeInactive && !go.activeSelf)) return;
			list.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform)
			{
				Collect(child.gameObject, list, includeInactive, false);
			}
		}

		public void SendMessage(string methodName, object value = null) { Engine.Send(this, methodName, value); }

		internal void SetActiveRaw(bool value) { active = value; }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		/// <summary>
		/// Each component keeps its own tag, unlike Unity, where Component.tag reads and writes its
		/// GameObject's tag.
		/// </summary>
		public string tag { get; set; }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			// Setting enabled only stores the flag; no OnEnable or OnDisable is sent, unlike
			// Unity.
			set { isEnabled = value; }
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal WWW waitingFor;
		internal bool finished;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName)
		{
			var method = Engine.FindMethod(GetType(), methodName);
			return Engine.StartCoroutine(this, (IEnumerator)method.Invoke(this, new object[0]), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.coroutines)
			{
				if (c.owner == this && c.methodName == methodName) c.finished = true;
			}
		}
	}

	public class ScriptableObject : Object
	{
	}

	/// <summary>Position hierarchy: children follow their parent's position; rotation and scale are local.</summary>
	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation = Quaternion.identity;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

		public Vector3 position
		{
			// Adds localPosition to the parent's position without the parent's rotation or scale,
			// which Unity applies; e.g. a root parent at (2,0,0) scaled 2 with local (1,0,0) gives
			// (3,0,0) here and (4,0,0) in Unity.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 world = position;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
				if (newParent.gameObject.isPrefab && !gameObject.isPrefab) Engine.MarkPrefab(gameObject);
			}
			if (worldPositionStays) position = world;
		}

		internal void AdoptFrom(Transform old)
		{
			Transform oldParent = old.parentTransform;
			if (oldParent != null)
			{
				oldParent.children[oldParent.children.IndexOf(old)] = this;
				parentTransform = oldParent;
			}
			foreach (Transform child in old.children)
			{
				child.parentTransform = this;
				children.Add(child);
			}
		}

		/// <summary>
		/// Applies only this transform's own scale, not its rotation, unlike Unity.
		/// </summary>
		public Vector3 TransformPoint(Vector3 point) { return position + Vector3.Scale(point, localScale); }

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Rect rect;
	}
}
