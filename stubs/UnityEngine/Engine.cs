// Stand-in for the Unity engine's player loop, scene loading and Instantiate: the host (example/,
// tests) builds scenes in code and calls Engine.Frame() to run one frame at a fixed time step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>While true, new GameObjects are prefabs: inert assets outside the scene.</summary>
		public static bool MakingPrefabs;
		internal static bool loading;
		public static string ActiveScene { get; private set; }
		/// <summary>Called at the start of each frame, before any script runs (the host feeds input here).</summary>
		public static Action BeforeFrame;
		private static List<Action> nextFrame = new List<Action>();

		/// <summary>Runs an action at the start of the next frame (how the stand-ins answer "over the network").</summary>
		public static void NextFrame(Action action) { nextFrame.Add(action); }

		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

		/// <summary>
		/// Destroys every object not kept with DontDestroyOnLoad, builds the named scene, then wakes it.
		/// A scene is found by its name or by a path ending in it, as the engine does.
		/// </summary>
		public static void LoadScene(string name)
		{
			name = name.Substring(name.LastIndexOf('/') + 1);
			// The old scene is destroyed, and the new one is built and woken, all inside this
			// call. In Unity, a loaded scene replaces the current one only in the next frame.
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.transform.root.gameObject.keepOnLoad) DestroyNow(go);
			}
			// When a scene is not in the build, Unity logs an error and leaves the current scene
			// as it was. Here the exception is thrown after the current scene's objects have
			// already been destroyed.
			if (!scenes.TryGetValue(name, out Action builder))
			{
				throw new InvalidOperationException("Scene '" + name + "' is not registered by the host");
			}
			ActiveScene = name;
			loading = true;
			try
			{
				builder();
			}
			finally
			{
				loading = false;
			}
			foreach (GameObject go in objects.ToArray())
			{
				Awaken(go);
			}
			// What the scene's Awakes destroyed (duplicate singletons) is gone before anything starts.
			FlushDestroy();
		}

		/// <summary>Clears every object, coroutine and scene (between tests).</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) DestroyNow(go);
			objects.Clear();
			pendingDestroy.Clear();
			coroutines.Clear();
			nextFrame.Clear();
			scenes.Clear();
			BeforeFrame = null;
			MakingPrefabs = false;
			Time.Reset();
			Input.Reset();
		}

		/// <summary>One frame: Start, FixedUpdate (one fixed step a frame), Update, coroutines, OnGUI, then the deferred destroys.</summary>
		public static void Frame()
		{
			Time.Advance();
			BeforeFrame?.Invoke();
			List<Action> due = nextFrame;
			nextFrame = new List<Action>();
			foreach (Action action in due)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (!mb.started)
				{
					mb.started = true;
					Call(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (mb.started) Call(mb, "FixedUpdate");
			}
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (mb.started) Call(mb, "Update");
			}
			RunCoroutines();
			// No LateUpdate pass runs here, although Unity calls LateUpdate after Update and the
			// coroutines. Unity also calls OnGUI once for each GUI event, which is several times a
			// frame, while this loop calls it once.
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				Call(mb, "OnGUI");
			}
			FlushDestroy();
			Input.EndFrame();
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++) Frame();
		}

		/// <summary>Sends a message to every active script in the scene (OnApplicationPause, OnApplicationQuit, ...).</summary>
		public static void Broadcast(string methodName, object value = null)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && go.activeInHierarchy) Send(go, methodName, value);
			}
		}

		/// <summary>True while a coroutine waits for a WWW that has no answer yet.</summary>
		public static bool WaitingForNetwork
		{
			get { return coroutines.Any(c => !c.finished && c.waitingFor != null && !c.waitingFor.isDone); }
		}

		public static void MarkPrefab(GameObject go)
		{
			go.isPrefab = true;
			objects.Remove(go);
			foreach (Transform child in go.transform) MarkPrefab(child.gameObject);
		}

		private static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.destroyed && mb.enabled && mb.awoken) yield return mb;
				}
			}
		}

		internal static void Awaken(GameObject go)
		{
			if (go.destroyed || go.isPrefab || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) Awaken(c);
			foreach (Transform child in go.transform) Awaken(child.gameObject);
		}

		internal static void Awaken(Component c)
		{
			if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
			{
				// Only Awake is sent here, while Unity follows Awake with OnEnable on an enabled
				// script.
				mb.awoken = true;
				Call(mb, "Awake");
			}
		}

		internal static void SendToHierarchy(GameObject go, string methodName)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.awoken) Call(mb, methodName);
			}
			foreach (Transform child in go.transform) SendToHierarchy(child.gameObject, methodName);
		}

		internal static void Send(GameObject go, string methodName, object value)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.destroyed) Call(mb, methodName, value);
			}
		}

		private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string methodName)
		{
			if (methodCache.TryGetValue((type, methodName), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				found = t.GetMethods(AllInstance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
			}
			methodCache[(type, methodName)] = found;
			return found;
		}

		private static void Call(MonoBehaviour mb, string methodName, object value = null)
		{
			MethodInfo method = FindMethod(mb.GetType(), methodName);
			if (method == null) return;
			object[] args = method.GetParameters().Length == 1 ? new[] { value } : new object[0];
			try
			{
				object result = method.Invoke(mb, args);
				if (result is IEnumerator routine && method.ReturnType == typeof(IEnumerator)) StartCoroutine(mb, routine, methodName);
			}
			catch (TargetInvocationException e)
			{
				// The engine logs a script's exception and goes on with the next script.
				Debug.LogException(e.InnerException);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { owner = owner, methodName = methodName };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		private static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.finished || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
				{
					coroutines.Remove(c);
					continue;
				}
				if (c.waitingFor != null && !c.waitingFor.isDone) continue;
				c.waitingFor = null;
				Step(c);
			}
		}

		/// <summary>Runs a coroutine to its next wait: a nested IEnumerator runs inside it, a WWW waits for its answer.</summary>
		private static void Step(Coroutine c)
		{
			while (!c.finished && c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.finished = true;
					break;
				}
				if (!more)
				{
					c.stack.Pop();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					c.stack.Push(nested);
					continue;
				}
				// Any other yielded value resumes the routine on the next frame, including a
				// WaitForSeconds or a started Coroutine. In Unity, the routine waits out that time
				// or waits for the other coroutine to end.
				if (top.Current is WWW www) c.waitingFor = www;
				return;
			}
			c.finished = true;
			coroutines.Remove(c);
		}

		private static void FlushDestroy()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		private static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyNow(c);
				go.destroyed = true;
				go.transform.parent?.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (o is Component c)
			{
				// Only OnDestroy is sent here. Unity sends OnDisable before OnDestroy to an
				// enabled script on an active object.
				if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
				c.destroyed = true;
				if (!(c is Transform)) c.gameObject.components.Remove(c);
			}
			else
			{
				o.destroyed = true;
			}
		}

		// ---- Instantiate: clone the hierarchy, copy serialized fields, point references inside the clone at the clone ----

		internal static Object Clone(Object original, Transform parent)
		{
			if (original is ScriptableObject so)
			{
				var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				CopySerialized(so, copy, new Dictionary<Object, Object>());
				copy.name = so.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneObject(source, map, parent == null ? null : parent);
			clone.name = source.name + "(Clone)";
			foreach (var pair in map.ToArray())
			{
				if (pair.Key is Component sc && !(sc is Transform)) CopySerialized(sc, pair.Value, map);
			}
			if (parent == null) clone.transform.position = source.transform.position;
			if (!loading) Awaken(clone);
			return original is GameObject ? clone : map[original];
		}

		private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map, Transform parent)
		{
			var clone = new GameObject(source.name, false);
			clone.SetActiveRaw(source.activeSelf);
			map[source] = clone;
			foreach (Component c in source.components)
			{
				if (c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = clone;
				copy.name = source.name;
				if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
				clone.components.Add(copy);
				map[c] = copy;
			}
			Transform t = clone.transform, st = source.transform;
			t.localPosition = st.localPosition;
			t.localScale = st.localScale;
			t.rotation = st.rotation;
			if (parent != null) t.SetParent(parent, false);
			foreach (Transform child in st)
			{
				CloneObject(child.gameObject, map, t);
			}
			return clone;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
			return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
		}

		public static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(f)) yield return f;
				}
			}
		}

		private static void CopySerialized(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || depth > 7) return value;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (type.IsValueType || !type.IsSerializable) return value;
			object clone = Activator.CreateInstance(type, true);
			CopySerialized(value, clone, map);
			return clone;
		}

		/// <summary>Serialized lists, arrays and [Serializable] class fields are never null on a new object.</summary>
		public static void FillSerialized(object target, int depth)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				// A null string field is left null here, while Unity's serializer gives a
				// serialized string field an empty string.
				if (f.GetValue(target) != null) continue;
				Type ft = f.FieldType;
				if (ft.IsArray)
				{
					f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
				}
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
				{
					f.SetValue(target, Activator.CreateInstance(ft));
				}
				else if (ft.IsClass && ft.IsSerializable && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft)
					&& ft != typeof(string) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
				{
					object value = Activator.CreateInstance(ft);
					FillSerialized(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}
	}
}
