/*
 * An art-swap record under include tag 124 that holds an array of rules. Each rule carries an id,
 * a prefab name, a condition expression and a disabled flag, all optional for protobuf-net.
 */
using ProtoBuf;

[ProtoDerivedFromData(124, typeof(ProtoData))]
[ProtoContract]
public class ProtoArtSwap : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
    public ProtoArtSwapRule[] rules;
}

[ProtoContract]
public class ProtoArtSwapRule
{
	[ProtoMember(1, IsRequired = false)]
	public string id;
 	[ProtoMember(3, IsRequired = false)]
 	public ProtoExpression condition {get; set;}
 	[ProtoMember(4, IsRequired = false)]
 	public bool disabled {get; set;}
 	/// <summary>
 	/// This member carries wire number 2 even though it is declared last in the class.
 	/// </summary>
 	[ProtoMember(2, IsRequired = false)]
 	public string prefab {get; set;}
}
