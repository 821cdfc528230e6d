// Stand-in for Unity's Instantiate: copies a GameObject hierarchy with its components' serialized fields,
// pointing references inside the copied hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				var copy = (Object)CloneAsset(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Engine.DeferAwake++;
			GameObject root;
			try
			{
				root = CopyTree(sourceGo, map);
				foreach (var pair in new List<KeyValuePair<object, object>>(map))
					if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map, src.GetType().Assembly == typeof(Object).Assembly);
				root.name = sourceGo.name + "(Clone)";
				var t = root.transform;
				var st = sourceGo.transform;
				if (parent != null && !worldSpace && position == null)
				{
					t.SetParent(parent, false);
				}
				else
				{
					if (parent != null) t.SetParent(parent, false);
					t.position = position ?? st.position;
					t.rotation = rotation ?? st.rotation;
				}
				if (parent == null) Engine.SetScene(root, Engine.CurrentSceneHandle);
			}
			finally { Engine.DeferAwake--; }
			if (!root.m_isPrefab) Engine.Activate(root);
			return original is Component c ? (Object)map[c] : root;
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name);
			go.m_activeSelf = src.m_activeSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.AttachComponent(copy);
				if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
				map[c] = copy;
			}
			foreach (var child in src.transform.m_children)
			{
				var childCopy = CopyTree(child.m_gameObject, map);
				childCopy.transform.m_parent = go.transform;
				go.transform.m_children.Add(childCopy.transform);
			}
			return go;
		}

		static bool IsSerialized(FieldInfo f, bool allFields)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			// For scripts this skips a backing field marked [field: SerializeField], which Unity
			// serializes.
			if (f.Name.Contains("k__BackingField")) return allFields;
			return allFields || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, bool allFields)
		{
			for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
					if (IsSerialized(f, allFields)) f.SetValue(dst, CloneValue(f.GetValue(src), map, allFields));
		}

		static object CloneValue(object value, Dictionary<object, object> map, bool allFields)
		{
			if (value == null) return null;
			if (value is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
			var type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
			if (type.IsValueType)
			{
				if (type.Namespace == "UnityEngine" || type.Namespace == "System") return value;
				object boxed = value;
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(boxed, CloneValue(f.GetValue(value), map, allFields));
				return boxed;
			}
			if (map.TryGetValue(value, out var done)) return done;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				map[value] = copy;
				for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, allFields), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (var item in list) copy.Add(CloneValue(item, map, allFields));
				return copy;
			}
			// A serialized field of a class without [Serializable] ends up null in this stub;
			// Unity leaves such a field as the new instance's initializer set it.
			if (!allFields && !type.IsDefined(typeof(SerializableAttribute), false)) return null;
			if (allFields && !type.IsDefined(typeof(SerializableAttribute), false)) return value;
			var obj = Activator.CreateInstance(type, true);
			map[value] = obj;
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
					if (IsSerialized(f, allFields)) f.SetValue(obj, CloneValue(f.GetValue(value), map, allFields));
			return obj;
		}

		// What Unity's serializer gives a script's serialized fields when it loads it: an empty string, array or
		// list where a field holds nothing, and a new object of a [Serializable] class whose own fields (and those
		// of the objects in its arrays and lists) get the same, seven levels deep at most, as Unity does.
		internal static void FillSerialized(object target, int depth)
		{
			if (depth > 7) return;
			for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					if (!IsSerialized(f, false)) continue;
					var type = f.FieldType;
					object value = f.GetValue(target);
					if (value == null)
					{
						if (type == typeof(string)) value = "";
						else if (type.IsArray && type.GetArrayRank() == 1) value = Array.CreateInstance(type.GetElementType(), 0);
						else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
						else if (IsSerializableClass(type) && !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
							value = Activator.CreateInstance(type, true);
						if (value == null) continue;
						f.SetValue(target, value);
					}
					if (value is IList list && !(value is string))
					{
						foreach (var item in list) if (item != null && IsSerializableClass(item.GetType())) FillSerialized(item, depth + 1);
					}
					else if (IsSerializableClass(value.GetType())) FillSerialized(value, depth + 1);
				}
		}

		static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false) && type != typeof(string);
		}

		static object CloneAsset(Object original)
		{
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			for (var t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
					if (!f.IsStatic && !f.IsInitOnly) f.SetValue(copy, CloneValue(f.GetValue(original), map, true));
			return copy;
		}
	}
}
