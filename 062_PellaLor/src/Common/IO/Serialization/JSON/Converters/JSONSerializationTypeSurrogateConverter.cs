using System;
using System.Collections.Generic;
using System.Reflection;

namespace PellaLor.Common.IO.Serialization.JSON.Converters
{
	/// <summary>
	/// JSONSerializationTypeSurrogateConverter
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JSONSerializationTypeSurrogateConverter : JsonConverter
	{
		/// <summary>
		/// Static and shared, so registrations apply to every converter instance in the process.
		/// </summary>
		internal static List<IJSONSerializationTypeSurrogate> TypeSurrogates = new List<IJSONSerializationTypeSurrogate>();

		/// <summary>
		/// Assemblies already searched for surrogate classes.
		/// </summary>
		private static readonly List<Assembly> _searchedAssemblies = new List<Assembly>();

		/// <summary>
		/// The surrogate found for each type asked for; null when none serves it.
		/// </summary>
		private static readonly Dictionary<Type, IJSONSerializationTypeSurrogate> _surrogateByType = new Dictionary<Type, IJSONSerializationTypeSurrogate>();

		public override bool CanConvert(Type objectType)
		{
			return FindTypeSurrogate(objectType) != null;
		}

		public override object ReadJson(JsonReader reader, Type objectType)
		{
			return FindTypeSurrogate(objectType).JsonDeserialize(reader);
		}

		public override void WriteJson(JsonWriter writer, object value)
		{
			FindTypeSurrogate(value.GetType()).JsonSerialize(writer, value);
		}

		/// <summary>
		/// Finds the first surrogate that serves the type. The surrogate classes of this assembly
		/// and of the type's own assembly are created and added to
		/// <see cref="TypeSurrogates"/> the first time they are needed.
		/// </summary>
		private static IJSONSerializationTypeSurrogate FindTypeSurrogate(Type objectType)
		{
			lock (_surrogateByType)
			{
				IJSONSerializationTypeSurrogate surrogate;
				if (_surrogateByType.TryGetValue(objectType, out surrogate))
				{
					return surrogate;
				}

				AddTypeSurrogates(typeof(JSONSerializationTypeSurrogateConverter).Assembly);
				AddTypeSurrogates(objectType.Assembly);

				surrogate = null;
				foreach (IJSONSerializationTypeSurrogate candidate in TypeSurrogates)
				{
					if (candidate.CanConvert(objectType))
					{
						surrogate = candidate;
						break;
					}
				}

				_surrogateByType[objectType] = surrogate;
				return surrogate;
			}
		}

		private static void AddTypeSurrogates(Assembly assembly)
		{
			if (_searchedAssemblies.Contains(assembly))
			{
				return;
			}
			_searchedAssemblies.Add(assembly);

			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				// Types that could not be loaded are left out; the others are still searched.
				types = ex.Types;
			}

			foreach (Type type in types)
			{
				if (type == null || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters
					|| !typeof(IJSONSerializationTypeSurrogate).IsAssignableFrom(type)
					|| type.GetConstructor(Type.EmptyTypes) == null)
				{
					continue;
				}

				TypeSurrogates.Add((IJSONSerializationTypeSurrogate)Activator.CreateInstance(type));
			}
		}
	}
}
