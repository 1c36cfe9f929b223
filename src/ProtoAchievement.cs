/*
 * An achievement record that protobuf-net serializes as a ProtoData subtype under include tag 125,
 * so it can sit in a ProtoData-typed collection and come back as its concrete type. The
 * ProtoMember numbers, not the order of declaration, fix the wire layout. Renumbering a member
 * makes existing serialized data unreadable for that member.
 */
using ProtoBuf;

[ProtoDerivedFromData(125, typeof(ProtoData))]
[ProtoContract]
public class ProtoAchievement : ProtoData
{
    [ProtoMember(2, IsRequired = false)]
    public ProtoExpression progress { get; set; }
    [ProtoMember(3, IsRequired = false)]
    public string gameCenterId;
    [ProtoMember(4, IsRequired = false)]
    public string googlePlayId;
    [ProtoMember(7, IsRequired = false)]
    public string googlePlayIdProduction;
    [ProtoMember(8, IsRequired = false)]
    public string icon;
    [ProtoMember(9, IsRequired = false)]
    public string rewardItem;
    [ProtoMember(10, IsRequired = false)]
    public int steps;
    [ProtoMember(11, IsRequired = false)]
    public int levelUnlock;
    [ProtoMember(12, IsRequired = false)]
    public string group;
    [ProtoMember(13, IsRequired = false)]
    public int sequence;
    [ProtoMember(14, IsRequired = false)]
    public string altLoot {get; set;}
    [ProtoMember(15, IsRequired = false)]
    public ProtoExpression active;
	
    #region Loot
    /// <summary>
    /// Field number 5 is declared last but is written in numeric order, between googlePlayId (4)
    /// and googlePlayIdProduction (7).
    /// </summary>
    [ProtoMember(5, IsRequired = false)] public string loot { get; set; }
    #endregion
}
