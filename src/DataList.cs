/*
 * Wraps a string-keyed dictionary as a dynamic object, so entries can be read and written as
 * members, through the indexer, or through GetField and SetField. It is filled in one of two ways:
 * from the top-level properties of a Newtonsoft JObject, kept as JToken values, or by reflection
 * from the public instance properties and fields of any object. Both fill methods clear existing
 * entries first. ConvertObject copies entries back out into a new T by matching member names and
 * converting types. A missing name reads as null on every read path rather than failing.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Collections;

namespace MotorAccess
{
	public class DataList : DynamicObject
	{
		/// <summary>
		/// Open generic definitions are listed so that IsDictionary can compare them with a type's
		/// generic type definition.
		/// </summary>
		private static Type[] dictionaryInterfaces = new[] { typeof(IDictionary<, >), typeof(IDictionary), typeof(IReadOnlyDictionary<,>) };

		private readonly Dictionary<string, Object> _properties;
		public DataList() { _properties = new Dictionary<string, object>(); }
		/// <summary>
		/// The given dictionary is kept by reference, so a later change made through either this
		/// object or the caller's dictionary shows in both.
		/// </summary>
		public DataList(Dictionary<string, Object> properties) { _properties = properties; }
		public DataList(Object obj) { _properties = new Dictionary<string, object>(); AssignObject(obj); }
		public Object this[string key] { get { return GetField(key); } set { SetField(key, value); } }
		public override IEnumerable<string> GetDynamicMemberNames() { return _properties.Keys; }
		public void Clear() { _properties.Clear(); }
		public Int32 Count { get { return _properties.Count; } }

		public DataList AssignJson(Newtonsoft.Json.Linq.JObject json)
		{
			_properties.Clear();

			// Only top-level properties are copied. Nested objects stay as JObject tokens and
			// plain values stay as JValue, for ConvertObject to convert later.
			var keyvaluePairs = json.Properties();

			foreach (var keyvaluePair in keyvaluePairs)
				_properties.Add(keyvaluePair.Name, keyvaluePair.Value);

			return this;
		}

		public DataList AssignObject(Object obj)
		{
			_properties.Clear();

			// A null obj throws here, after the existing entries have already been cleared.
			Type type = obj.GetType();

			PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

			foreach (PropertyInfo property in properties)
			{
				Object value = type.GetProperty(property.Name)?.GetValue(obj, null);
				_properties.Add(property.Name, value);
			}

			// Fields are added after properties, using the same name-to-value mapping.
			FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);

			foreach (FieldInfo field in fields)
			{
				Object value = field.GetValue(obj);
				_properties.Add(field.Name, value);
			}

			return this;
		}

		public Object GetField(String name)
		{
			if (_properties.ContainsKey(name))
				return _properties[name];

			return null;
		}

		public void SetField(String name, Object value)
		{
			if (_properties.ContainsKey(name))
				_properties[name] = value;
			else
				_properties.Add(name, value);
		}

		/// <summary>
		/// Always returns true, so reading an unknown dynamic member gives null instead of a binder
		/// exception.
		/// </summary>
		public override bool TryGetMember(GetMemberBinder binder, out Object result)
		{
			if (_properties.ContainsKey(binder.Name))
			{
				result = _properties[binder.Name];
			}
			else
			{
				result = null;
			}
			return true;
		}

		public override bool TrySetMember(SetMemberBinder binder, Object value)
		{
			if (_properties.ContainsKey(binder.Name))
			{
				_properties[binder.Name] = value;
				return true;
			}
			else
			{
				_properties.Add(binder.Name, value);
				return true;
			}
		}

		/// <summary>
		/// True when the type is one of the listed interfaces, a constructed form of one, or
		/// implements one. For example, Dictionary&lt;string,int&gt; implements
		/// IDictionary&lt;string,int&gt;, whose generic definition is IDictionary&lt;,&gt;.
		/// </summary>
		public static bool IsDictionary(Type type)
		{
			return dictionaryInterfaces.Any(dictInterface =>
				dictInterface == type
				|| (type.IsGenericType && dictInterface == type.GetGenericTypeDefinition())
				|| type.GetInterfaces().Any(typeInterface =>
					typeInterface == dictInterface
					|| (typeInterface.IsGenericType && dictInterface == typeInterface.GetGenericTypeDefinition())));
		}

		/// <summary>
		/// Fills the public properties and then the public fields of a new T from entries of the
		/// same name; a missing or null entry leaves T's default. Non-generic targets go through
		/// Convert.ChangeType, which throws if the value cannot convert; for example, a JValue
		/// holding 5 becomes int 5. Generic targets take the value as is when it is assignable,
		/// rebuild a JObject with ToObject, convert Nullable&lt;X&gt; to X, and otherwise try
		/// ChangeType and use null if it fails.
		/// </summary>
		public T ConvertObject<T>() where T : new()
		{
			T result = new T();

			PropertyInfo[] properties = typeof(T).GetProperties();

			foreach (var property in properties)
			{
				var value = GetField(property.Name);

				Object safeValue = null;

				if (value == null)
				{
					continue;
				}
				else if (!property.PropertyType.IsGenericType)
					safeValue = Convert.ChangeType(value, property.PropertyType);
				else if (property.PropertyType.IsAssignableFrom(_properties[property.Name].GetType()))
					safeValue = value;
				else if (value.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
					safeValue = Newtonsoft.Json.Linq.JObject.FromObject(value).ToObject(property.PropertyType);
				else
				{
					Type genericType = property.PropertyType.GetGenericTypeDefinition();

					if (genericType == typeof(Nullable<>))
						safeValue = Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType));
					else
					{
						try { safeValue = Convert.ChangeType(value, property.PropertyType); }
						catch { safeValue = null; }
					}
				}

				property.SetValue(result, safeValue, null);
			}

			FieldInfo[] fields = typeof(T).GetFields();

			foreach (var fieldinfo in fields)
			{
				var value = GetField(fieldinfo.Name);

				Object safeValue = null;

				if (value == null)
				{
					continue;
				}
				else if (!fieldinfo.FieldType.IsGenericType)
					safeValue = Convert.ChangeType(value, fieldinfo.FieldType);
				else if (fieldinfo.FieldType.IsAssignableFrom(_properties[fieldinfo.Name].GetType()))
					safeValue = value;
				else
				{
					// Unlike the property loop, this field loop tests for Nullable<> before the
					// JObject case.
					Type genericType = fieldinfo.FieldType.GetGenericTypeDefinition();

					if (genericType == typeof(Nullable<>))
						safeValue = Convert.ChangeType(value, Nullable.GetUnderlyingType(fieldinfo.FieldType));
					else if (value.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
						safeValue = Newtonsoft.Json.Linq.JObject.FromObject(value).ToObject(fieldinfo.FieldType);
					else
					{
						try { safeValue = Convert.ChangeType(value, fieldinfo.FieldType); }
						catch { safeValue = null; }
					}
				}

				fieldinfo.SetValue(result, safeValue);
			}

			return result;
		}
	}
}
