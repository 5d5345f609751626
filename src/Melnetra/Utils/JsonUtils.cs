/*
 * Wraps the JsonFx reader and writer behind static helpers. The byte overloads convert between
 * bytes and strings as UTF-8 through StringUtils.
 */
namespace Melnetra.Utils
{
    /// <summary>
    /// Helper to simplify serialization/deserialization.
    /// 
    /// Current implementation uses the JsonFx serializer
    /// </summary>
    public static class JsonUtils
    {
        public static string Serialize(object input)
        {
            return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(input);
        }

        public static T Deserialize<T>(string input)
        {
            return Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<T>(input);
        }

        public static T Deserialize<T>(byte[] input)
        {
            return Deserialize<T>(StringUtils.BytesToString(input));
        }

        public static byte[] SerializeToBytes(object input)
        {
            return StringUtils.StringToBytes(Serialize(input));
        }

        public static string SerializeForJavascript(object obj)
        {
            return UnityEngine.WWW.EscapeURL(Serialize(obj));
        }
    }
}
