/*
 * Declares internal serializer contracts: type serializers add instance creation and callbacks,
 * and proxies expose their serializer.
 */
namespace ProtoBuf.Serializers {
  internal interface IProtoTypeSerializer : IProtoSerializer {
    bool HasCallbacks(ProtoBuf.Meta.TypeModel.CallbackType callbackType);
    bool CanCreateInstance();
    object CreateInstance(ProtoReader source);
    void Callback(object value, ProtoBuf.Meta.TypeModel.CallbackType callbackType, SerializationContext context);
  }

  internal interface ISerializerProxy {
    IProtoSerializer Serializer { get; }
  }
}
