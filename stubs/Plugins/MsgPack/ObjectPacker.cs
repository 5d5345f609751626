// Stand-in for MsgPack's ObjectPacker: packs objects to MessagePack bytes and back (fields and
// properties by name), handing the work on to the MessagePack package.
using MessagePack;
using MessagePack.Resolvers;

namespace MsgPack
{
	public class ObjectPacker
	{
		static readonly MessagePackSerializerOptions s_Options = ContractlessStandardResolver.Options;

		public byte[] Pack(object o) { return MessagePackSerializer.Serialize(o.GetType(), o, s_Options); }

		public T Unpack<T>(byte[] buf) { return MessagePackSerializer.Deserialize<T>(buf, s_Options); }
	}
}
