using System;
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// A quest of the config data; runtimeState is the player's progress in it.
/// </summary>
[ProtoDerivedFromData(115, typeof(ProtoData))]
[ProtoContract]
public class ProtoQuest : ProtoData
{
	public ProtoQuestState runtimeState { get; set; }
}

[ProtoContract]
public class ProtoQuestReward
{
}

[ProtoDerivedFromData(105, typeof(ProtoData))]
[ProtoContract]
public class ProtoSound : ProtoData
{
}

/// <summary>
/// A named setting of the game.
/// </summary>
[ProtoDerivedFromData(113, typeof(ProtoData))]
[ProtoContract]
public class ProtoSetting : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
	public string value;
}

[ProtoDerivedFromData(120, typeof(ProtoData))]
[ProtoContract]
public class ProtoUIManagerData : ProtoData
{
}

/// <summary>
/// Something the market sells.
/// </summary>
[ProtoDerivedFromData(130, typeof(ProtoData))]
[ProtoContract]
public class ProtoMarketItem : ProtoData, IProtoMarketItem
{
	[ProtoMember(2)] public int blobLoadLimit { get; set; }
	[ProtoMember(3)] public int buildAmount { get; set; }
	[ProtoMember(4)] public string buildItem { get; set; }
	[ProtoMember(5)] public ProtoExpression buyableExpression { get; set; }
	[ProtoMember(6)] public int groupLimit { get; set; }
	[ProtoMember(7)] public string groupName { get; set; }
	[ProtoMember(8)] public bool isGranted { get; set; }
	[ProtoMember(9)] public int levelUnlock { get; set; }
	[ProtoMember(10)] public ProtoExpression limitedTimeExpression { get; set; }
	[ProtoMember(11)] public int marketCategory { get; set; }
	[ProtoMember(12)] public string marketIcon { get; set; }
	[ProtoMember(13)] public int marketPriority { get; set; }
	[ProtoMember(14)] public int maxInstances { get; set; }
	[ProtoMember(15)] public KeyValuePair<string, int>[] purchaseCosts { get; set; }
	[ProtoMember(16)] public int sellPrice { get; set; }
	[ProtoMember(17)] public bool showInMarket { get; set; }
	[ProtoMember(18)] public bool suppressAvailabilityAlert { get; set; }
	[ProtoMember(19)] public ProtoExpression visibleExpression { get; set; }
}

/// <summary>
/// Marks a data class whose members the code generator must not override.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ProtoSkipOverrideCodeGen : Attribute
{
}

/// <summary>
/// Marks a field the scene must fill.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class RequiredData : Attribute
{
}
