/*
 * Roots the serialized data model. ProtoData holds the shared id, and each ProtoInclude registers
 * a subclass tag so protobuf-net can write and restore the concrete type behind a base reference.
 * That lets ProtoDatabase keep mixed records in one string-keyed dictionary. ProtoDerivedFromData
 * repeats the tag and base type on each subclass, and its values match the includes here.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Include tags share the number space with ProtoData's own field 1, so each must be unique.
/// Changing one breaks reading data written with the old tag.
/// </summary>
[ProtoInclude(114, typeof(ProtoMarketingPopup))]
[ProtoInclude(128, typeof(ProtoEvent))]
[ProtoInclude(122, typeof(ProtoMapObstruction))]
[ProtoInclude(129, typeof(ProtoBoost))]
[ProtoInclude(126, typeof(ProtoMapDebris))]
[ProtoInclude(115, typeof(ProtoQuest))]
[ProtoInclude(125, typeof(ProtoAchievement))]
[ProtoInclude(123, typeof(ProtoLanguage))]
[ProtoInclude(127, typeof(ProtoInventoryBundle))]
[ProtoInclude(111, typeof(ProtoLevel))]
[ProtoInclude(119, typeof(ProtoMapZone))]
[ProtoInclude(105, typeof(ProtoSound))]
[ProtoInclude(113, typeof(ProtoSetting))]
[ProtoContract]
[ProtoInclude(124, typeof(ProtoArtSwap))]
[ProtoInclude(120, typeof(ProtoUIManagerData))]
[ProtoInclude(110, typeof(ProtoInventoryItem))]
[ProtoInclude(130, typeof(ProtoMarketItem))]
public class ProtoData
{
    [ProtoMember(1, IsRequired = false)]
    public string id;
}

[ProtoContract(Name = "ProtoDatabase")]
public class ProtoDatabase
{
    [ProtoMember(1, IsRequired = false)]
    public Dictionary<string, ProtoData> datas;
}

[AttributeUsage(AttributeTargets.Class)]
public class ProtoDerivedFromData : Attribute
{
    public int tag;
    public Type baseType;
    
    public ProtoDerivedFromData(int t, Type derivedFrom)
    {
        tag = t;
        baseType = derivedFrom;
    }
}
