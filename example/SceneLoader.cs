// The host's part: builds a scene from a data file the way the engine deserializes one. Each object
// has a name, an optional parent, position and active flag, and its components with their public and
// [SerializeField] fields; a reference to an object is the name of an object built here, and art
// (Sprite, AudioClip) is a blank placeholder of that name. Engine parts a view needs and the data
// leaves out (Text, Image, SpriteRenderer, Animator, child GameObjects) are made as blank children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

public class SceneLoader
{
	private readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
	private readonly Dictionary<string, Object> art = new Dictionary<string, Object>();
	private readonly JsonSerializer serializer;
	private GameObject owner;

	public SceneLoader()
	{
		serializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			Converters = { new ReferenceConverter(this) },
			ObjectCreationHandling = ObjectCreationHandling.Replace
		});
	}

	public GameObject this[string name]
	{
		get { return objects.TryGetValue(name, out GameObject go) ? go : null; }
	}

	private readonly List<(string, string, string, JToken)> overrides = new List<(string, string, string, JToken)>();

	/// <summary>A field value that replaces the file's (how the host applies its options).</summary>
	public void Override(string objectName, string component, string field, object value)
	{
		overrides.Add((objectName, component, field, JToken.FromObject(value)));
	}

	/// <summary>Builds every object of the file, then sets the fields (so references may point forward).</summary>
	public void Load(string path)
	{
		JObject scene = JObject.Parse(File.ReadAllText(path));
		if (scene["include"] is JArray includes)
		{
			// Objects every scene holds come from the included files, ahead of the scene's own.
			var all = new JArray();
			foreach (string include in includes)
			{
				foreach (JToken entry in JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), include)))["objects"]) all.Add(entry);
			}
			foreach (JToken entry in scene["objects"]) all.Add(entry);
			scene["objects"] = all;
		}
		foreach (var (objectName, component, field, value) in overrides)
		{
			JObject entry = scene["objects"].Cast<JObject>().FirstOrDefault(o => (string)o["name"] == objectName);
			if (entry != null && entry["components"][component] is JObject fields) fields[field] = value;
		}
		var pending = new List<(Component, JObject)>();
		foreach (JObject entry in scene["objects"])
		{
			string name = (string)entry["name"];
			if (entry["asset"] != null)
			{
				// A ScriptableObject asset, referenced by its name like an object.
				Object asset = (Object)Activator.CreateInstance(FindType((string)entry["asset"]), true);
				asset.name = name;
				Engine.FillSerialized(asset, 0);
				art["asset:" + name] = asset;
				using (JsonReader reader = entry["fields"].CreateReader()) serializer.Populate(reader, asset);
				continue;
			}
			Engine.MakingPrefabs = (bool?)entry["prefab"] ?? false;
			GameObject go = new GameObject(name);
			Engine.MakingPrefabs = false;
			objects[name] = go;
			if (entry["parent"] != null) go.transform.SetParent(objects[(string)entry["parent"]].transform, false);
			if (entry["position"] is JArray p) go.transform.position = new Vector3((float)p[0], (float)p[1], (float)p[2]);
			if (entry["components"] is JObject components)
			{
				foreach (var component in components)
				{
					Component c = go.AddComponent(FindType(component.Key));
					pending.Add((c, (JObject)component.Value));
				}
			}
			if (entry["tag"] != null) foreach (Component c in go.GetComponents<Component>()) c.tag = (string)entry["tag"];
			if ((bool?)entry["active"] == false) go.SetActive(false);
		}
		foreach (var (component, fields) in pending)
		{
			owner = component.gameObject;
			if (fields.Count == 0) continue;
			using (JsonReader reader = fields.CreateReader()) serializer.Populate(reader, component);
		}
		owner = null;
		foreach (var (component, _) in pending) FillViewParts(component);
		foreach (JObject entry in scene["objects"])
		{
			if (entry["onClick"] is JObject call) AddPersistentListener(objects[(string)entry["name"]], call);
		}
	}

	/// <summary>A button's click calls a method of a script, with constant arguments, as a scene sets it up.</summary>
	private void AddPersistentListener(GameObject button, JObject call)
	{
		Component target = (Component)Resolve((string)call["target"], FindType((string)call["component"]));
		MethodInfo method = target.GetType().GetMethods().First(m => m.Name == (string)call["method"]);
		ParameterInfo[] parameters = method.GetParameters();
		JArray args = call["args"] as JArray ?? new JArray();
		object[] values = parameters.Select((p, i) => i < args.Count ? args[i].ToObject(p.ParameterType) : p.DefaultValue).ToArray();
		button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => method.Invoke(target, values));
	}

	public static Type FindType(string name)
	{
		foreach (Assembly assembly in new[] { typeof(Mod).Assembly, typeof(GameObject).Assembly })
		{
			Type t = assembly.GetTypes().FirstOrDefault(x => x.FullName == name || x.Name == name);
			if (t != null) return t;
		}
		throw new ArgumentException("Unknown component type " + name);
	}

	private static bool IsViewPart(Type t)
	{
		return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(GameObject).Assembly);
	}

	/// <summary>Blank children for the engine parts a component references and the data leaves out.</summary>
	private void FillViewParts(Component component)
	{
		foreach (FieldInfo f in Engine.SerializedFields(component.GetType()))
		{
			if (f.GetValue(component) is Object o && o) continue;
			if (typeof(Sprite).IsAssignableFrom(f.FieldType) || typeof(AudioClip).IsAssignableFrom(f.FieldType))
			{
				f.SetValue(component, Art(f.FieldType, f.Name));
			}
			else if (IsViewPart(f.FieldType))
			{
				GameObject child = MakePart(component.gameObject, component.gameObject.name + "." + f.Name, f.FieldType);
				f.SetValue(component, f.FieldType == typeof(GameObject) ? (object)child : child.GetComponent(f.FieldType));
			}
		}
	}

	/// <summary>A blank child of the given object, holding the engine part, registered under its name.</summary>
	private GameObject MakePart(GameObject parent, string name, Type type)
	{
		GameObject part = objects[name] = new GameObject(name);
		part.transform.SetParent(parent.transform, false);
		if (type != typeof(GameObject)) part.AddComponent(type);
		return part;
	}

	private Object Art(Type type, string name)
	{
		if (!art.TryGetValue(type.Name + ":" + name, out Object o))
		{
			o = (Object)Activator.CreateInstance(type);
			o.name = name;
			art[type.Name + ":" + name] = o;
		}
		return o;
	}

	internal object Resolve(string name, Type type)
	{
		if (name == null) return null;
		if (art.TryGetValue("asset:" + name, out Object found) && type.IsInstanceOfType(found)) return found;
		if (typeof(Sprite).IsAssignableFrom(type) || typeof(AudioClip).IsAssignableFrom(type) || typeof(Material).IsAssignableFrom(type)) return Art(type, name);
		if (!objects.TryGetValue(name, out GameObject go))
		{
			if (owner == null || !IsViewPart(type)) throw new ArgumentException("No object named " + name);
			// An engine part named only by a field is a blank child of the object that names it.
			go = MakePart(owner, name, type);
		}
		if (type == typeof(GameObject) || type == typeof(Object)) return go;
		Component c = go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
		if (c == null) throw new ArgumentException(name + " has no " + type.Name);
		return c;
	}

	private class FieldResolver : DefaultContractResolver
	{
		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			return Engine.SerializedFields(objectType).Cast<MemberInfo>().ToList();
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.Readable = property.Writable = true;
			return property;
		}
	}

	private class ReferenceConverter : JsonConverter
	{
		private readonly SceneLoader loader;

		public ReferenceConverter(SceneLoader loader) { this.loader = loader; }

		public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return loader.Resolve((string)reader.Value, objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteValue(((Object)value).name); }
	}
}
