/*
 * Serializes Uri values for protobuf through a string serializer in the tail, writing each Uri as
 * its absolute URI text.
 */
using System;
namespace ProtoBuf.Serializers
{
	sealed class UriDecorator : ProtoDecoratorBase
	{
		private static readonly Type expectedType = typeof(Uri);

		public UriDecorator(ProtoBuf.Meta.TypeModel model, IProtoSerializer tail)
			: base(tail) { }

		public override Type ExpectedType { get { return expectedType; } }
		public override bool RequiresOldValue { get { return false; } }
		public override bool ReturnsValue { get { return true; } }
		public override void Write(object value, ProtoWriter dest)
		{
			Tail.Write(((Uri)value).AbsoluteUri, dest);
		}

		public override object Read(object value, ProtoReader source)
		{
			string s = (string)Tail.Read(null, source);
			// An empty string reads back as null; any other text is parsed into a new Uri.
			return s.Length == 0 ? null : new Uri(s);
		}
	}
}
