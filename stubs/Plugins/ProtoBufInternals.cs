// Stand-ins for the parts of protobuf-net that the package keeps internal and the game's own
// protobuf-net fragments (src/ProtoBuf) name: the serializer chain's interface and
// decorator base, and the callback kinds.
using System;

namespace ProtoBuf.Serializers
{
	internal interface IProtoSerializer
	{
		Type ExpectedType { get; }
		void Write(object value, ProtoWriter dest);
		object Read(object value, ProtoReader source);
		bool RequiresOldValue { get; }
		bool ReturnsValue { get; }
	}

	/// <summary>A serializer that hands the value on to the next one, its tail.</summary>
	internal abstract class ProtoDecoratorBase : IProtoSerializer
	{
		protected readonly IProtoSerializer Tail;

		protected ProtoDecoratorBase(IProtoSerializer tail)
		{
			Tail = tail;
		}

		public abstract Type ExpectedType { get; }
		public abstract void Write(object value, ProtoWriter dest);
		public abstract object Read(object value, ProtoReader source);
		public abstract bool RequiresOldValue { get; }
		public abstract bool ReturnsValue { get; }
	}
}

namespace ProtoBuf.Meta
{
	/// <summary>The type model as the fragments name it, for its callback kinds.</summary>
	internal abstract class TypeModel
	{
		public enum CallbackType
		{
			BeforeSerialize,
			AfterSerialize,
			BeforeDeserialize,
			AfterDeserialize
		}
	}
}
