// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): JsonWriter/JsonReader and JsonIgnore,
// handing the work on to Newtonsoft.Json. Members marked [JsonIgnore] are neither written nor read.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pathfinding.Serialization.JsonFx
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute
	{
	}

	class IgnoringResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty p = base.CreateProperty(member, memberSerialization);
			if (member.IsDefined(typeof(JsonIgnoreAttribute), true))
				p.Ignored = true;
			return p;
		}
	}

	public static class JsonWriter
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
			ContractResolver = new IgnoringResolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string Serialize(object value) { return JsonConvert.SerializeObject(value, Settings); }
	}

	public static class JsonReader
	{
		public static T Deserialize<T>(string value) { return JsonConvert.DeserializeObject<T>(value, JsonWriter.Settings); }
	}
}
