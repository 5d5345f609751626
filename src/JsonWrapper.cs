/// <summary>
/// The game's JSON entry point: the JsonFx serializer, so the models' [JsonIgnore] marks hold
/// (UserOption.Parent and Children would otherwise loop).
/// </summary>
public static class JsonWrapper
{
	public static string Serialize<T>(T value)
	{
		return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(value);
	}

	public static T Deserialize<T>(string json)
	{
		return Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<T>(json);
	}
}
