/*
 * Extension helpers here evaluate a ProtoExpression into a typed value, or return a
 * caller-supplied default when there is nothing to evaluate. The rest of the file declares
 * protobuf-net contracts for game data records. Most records derive from ProtoData and carry
 * ProtoDerivedFromData with a number alongside their ProtoMember field numbers. Those field
 * numbers define the wire format, so changing one stops previously serialized data from mapping
 * back onto the same property. ProtoPhase stands alone and lazily resolves its quests and reward
 * pair from the ids it was deserialized with, caching the results.
 */
using System;
using System.Collections.Generic;

public static class ProtoExpressionExtensions
{
    /// <summary>
    /// Each overload calls IsNullOrEmpty before RPNEvaluate, so evaluation runs only when there is
    /// a non-empty stream. The result is then passed through System.Convert, which throws instead
    /// of returning the default if the value cannot be converted.
    /// </summary>
    public static bool EvaluateOrDefault(this ProtoExpression expr, bool defaultIfEmpty)
    {
        return !IsNullOrEmpty(expr) ? Convert.ToBoolean(expr.RPNEvaluate()) : defaultIfEmpty;
    }

    public static double EvaluateOrDefault(this ProtoExpression expr, double defaultIfEmpty)
    {
        return !IsNullOrEmpty(expr) ? Convert.ToDouble(expr.RPNEvaluate()) : defaultIfEmpty;
    }

    public static int EvaluateOrDefault(this ProtoExpression expr, int defaultIfEmpty)
    {
        // Convert.ToInt32 rounds a fractional result to the nearest even integer, so an evaluated
        // 2.5 gives 2 and 3.5 gives 4. It throws OverflowException when the value is outside the
        // int range.
        return !IsNullOrEmpty(expr) ? Convert.ToInt32(expr.RPNEvaluate()) : defaultIfEmpty;
    }

    public static long EvaluateOrDefault(this ProtoExpression expr, long defaultIfEmpty)
    {
        // Values outside the long range make Convert.ToInt64 throw OverflowException rather than
        // fall back to defaultIfEmpty.
        return !IsNullOrEmpty(expr) ? Convert.ToInt64(expr.RPNEvaluate()) : defaultIfEmpty;
    }

    public static float EvaluateOrDefault(this ProtoExpression expr, float defaultIfEmpty)
    {
        return !IsNullOrEmpty(expr) ? Convert.ToSingle(expr.RPNEvaluate()) : defaultIfEmpty;
    }

    public static string EvaluateOrDefault(this ProtoExpression expr, string defaultIfEmpty)
    {
        // Unlike the other overloads, no Convert call is made here. The string is whatever
        // ToString yields on the evaluated object.
        return !IsNullOrEmpty(expr) ? expr.RPNEvaluate().ToString() : defaultIfEmpty;
    }

    /// <summary>
    /// Three cases count as empty: a null expression, a null rpnStream, or a zero-length stream. A
    /// present but blank expression therefore behaves exactly like a missing one. Because this is
    /// an extension method, calling it on a null reference is allowed and returns true.
    /// </summary>
    public static bool IsNullOrEmpty(this ProtoExpression expr)
    {
        return expr == null || expr.rpnStream == null || expr.rpnStream.Length == 0;
    }
}

/// <summary>
/// The attribute may be placed only on methods, and it declares no members, so its presence is the
/// only information it carries.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ProtoExpressionMethodTableSetup : Attribute
{
}



/// <summary>
/// Holds a single dictionary from string keys to int values. protobuf-net writes the dictionary as
/// repeated key/value entries under field 2.
/// </summary>
[ProtoDerivedFromData(127, typeof(ProtoData))]
[ProtoBuf.ProtoContract]
public class ProtoInventoryBundle : ProtoData
{
	public ProtoInventoryBundle () { }
	// -------------------------------------------------------------------------- PROTO v51
	[ProtoBuf.ProtoMember(2)]
	public Dictionary<string, int> items { get; set; }
	// -------------------------------------------------------------------------- PROTO v51
}


/// <summary>
/// |ProtoData | proto id | proto contents |
/// |name: ProtoData | ProtoDataTypeEnum | data: ProtoData |
/// </summary>
[ProtoDerivedFromData(110, typeof(ProtoData))]
[ProtoBuf.ProtoContract]
public class ProtoInventoryItem : ProtoData, IProtoItem
{
	public ProtoInventoryItem () : base() { }

#region
// -------------------------------------------------------------------------- PROTO v28
	[ProtoBuf.ProtoMember( 60 )]
	public bool allowMaxOverflow		{ get; set; }

	[ProtoBuf.ProtoMember( 31  )]
	public bool canBeVisibleBeforeAlmostUnlocked		{ get; set; }

	[ProtoBuf.ProtoMember(50)]
	public bool canSendToBackForty					{ get; set; }

    [ProtoBuf.ProtoMember(54)]
    public string craftingLocationOverride { get; set; }
    
    [ProtoBuf.ProtoMember(26  )]
	public string craftingLoot		{ get; set; }

    [ProtoBuf.ProtoMember(53)]
    public int craftingRewardAmountOverride { get; set; }
    
    [ProtoBuf.ProtoMember(52)]
    public string craftingRewardOverride { get; set; }

    [ProtoBuf.ProtoMember(23  )]
	public int creationAccelerationCashCost		{ get; set; }

    [ProtoBuf.ProtoMember(27  )]
	public int creationTimeFromScratchSeconds		{ get; set; }

	[ProtoBuf.ProtoMember(22  )]
	public int creationTimeSeconds		{ get; set; }

    /// <summary>
    /// This expression may be absent. The EvaluateOrDefault overloads above return their default in
    /// that case instead of evaluating.
    /// </summary>
    [ProtoBuf.ProtoMember(63)]
    public ProtoExpression customGrantExpression { get; set; }
    
    [ProtoBuf.ProtoMember(44  )]
	public int difficulty				{ get; set; }

    [ProtoBuf.ProtoMember(38)]
    public string dooberCollectSound { get; set; }
    
    [ProtoBuf.ProtoMember(58  )]
	public string expansion1				{ get; set; }

	[ProtoBuf.ProtoMember(59  )]
	public string expansion2				{ get; set; }

    [ProtoBuf.ProtoMember(61)]
    public string forEventId { get; set; }
    
    [ProtoBuf.ProtoMember(25  )]
	public int hardCashPrice			{ get; set; }

    [ProtoBuf.ProtoMember(47)]
    public int hideInDragonMerchantLevel { get; set; }
    
    [ProtoBuf.ProtoMember(43)]
    public int hideInMerchantLevel { get; set; }
    
    [ProtoBuf.ProtoMember(15  )]
	public string icon					{ get; set; }

    [ProtoBuf.ProtoMember(51)]
    public bool isBasic { get; set; }
    
    [ProtoBuf.ProtoMember(55)]
    public bool isRare { get; set; }
    
    [ProtoBuf.ProtoMember(9  )]
	public int levelUnlock				{ get; set; }

    [ProtoBuf.ProtoMember(49)]
    public int maxInventoryCount { get; set; }
    
    [ProtoBuf.ProtoMember(33)]
    public int maxSeafaringAmount { get; set; }
    
    [ProtoBuf.ProtoMember(57)]
    public int maxSeafaringPrice { get; set; }
    
    [ProtoBuf.ProtoMember(32)]
    public int minSeafaringAmount { get; set; }
    
    [ProtoBuf.ProtoMember(56)]
    public int minSeafaringPrice { get; set; }
    
    [ProtoBuf.ProtoMember(45  )]
	public int offerPrice				{ get; set; }

    [ProtoBuf.ProtoMember(46)]
    public int offerXp { get; set; }
    
    [ProtoBuf.ProtoMember(62)]
    public int ordersBonusBarPoints { get; set; }
    
    /// <summary>
    /// Stored as an array of string/int pairs rather than a dictionary, so the same key may appear
    /// more than once and entry order is kept.
    /// </summary>
    [ProtoBuf.ProtoMember(3  )]
	public KeyValuePair<string, int>[] purchaseCosts { get; set; }

    [ProtoBuf.ProtoMember(18  )]
	public string rarity				{ get; set; }

    [ProtoBuf.ProtoMember(35)]
    public bool seafaringBlackList { get; set; }
    
    [ProtoBuf.ProtoMember(34)]
    public string seafaringCurrency { get; set; }
    
    [ProtoBuf.ProtoMember(24  )]
	public int sellPrice				{ get; set; }

    [ProtoBuf.ProtoMember(16)]
    public bool showInBarn { get; set; }
    
    [ProtoBuf.ProtoMember(17)]
    public bool showInSilo { get; set; }
    
	/// <summary>
	/// Has no ProtoMember attribute, so it is not serialized and is recomputed from the two flags
	/// on each read. For example, showInBarn false and showInSilo true gives true.
	/// </summary>
	public bool showInStorage						{ get { return showInBarn || showInSilo; } }
    
    [ProtoBuf.ProtoMember(19  )]
	public string source1				{ get; set; }

	[ProtoBuf.ProtoMember(20  )]
	public string source2				{ get; set; }

	[ProtoBuf.ProtoMember(21  )]
	public string source3				{ get; set; }

    [ProtoBuf.ProtoMember(28)]
    public int storageLimit { get; set; }
    
    /// <summary>
    /// Like customGrantExpression, this may be null or empty. Reading it through EvaluateOrDefault
    /// avoids evaluating a missing stream.
    /// </summary>
    [ProtoBuf.ProtoMember(30  )]
	public ProtoExpression visibleExpression { get; set; }

// -------------------------------------------------------------------------- PROTO v28
#endregion

}



[ProtoDerivedFromData(123, typeof(ProtoData))]
[ProtoBuf.ProtoContract]
public class ProtoLanguage : ProtoData
{
	public ProtoLanguage () { }
	// -------------------------------------------------------------------------- PROTO v54
	[ProtoBuf.ProtoMember( 2 )]
	public byte[] data { get; set; }
	// -------------------------------------------------------------------------- PROTO v54
}


[ProtoDerivedFromData(111, typeof(ProtoData))]
[ProtoBuf.ProtoContract]
public class ProtoLevel : ProtoData
{
	/// <summary>
	/// Every member of this record is an int keyed by protobuf field numbers 2 to 8. There is no
	/// logic beyond storage.
	/// </summary>
	public ProtoLevel()
	{ }

	#region protobuff


	[ProtoBuf.ProtoMember( 8 )]
	public int boostCoinPriceMultiplier { get; set; }

	[ProtoBuf.ProtoMember( 5 )]
	public int coinsPerCrown { get; set; }
	
	[ProtoBuf.ProtoMember( 7 )]
	public int crateSize { get; set; }

	[ProtoBuf.ProtoMember( 4 )]
	public int desiredMins { get; set; }
	
	/// <summary>
	/// ex; level 0: xp goal 100
	/// ex; level 1: xp goal 120
	/// ex; level 2: xp goal 300
	/// ex; etc
	/// </summary>
	[ProtoBuf.ProtoMember( 2 )]
	public int level { get; set; }

	[ProtoBuf.ProtoMember( 6 )]
	public int marketItemLevelReveal { get; set; }
	
	[ProtoBuf.ProtoMember( 3 )]
	public int xpRequirement { get; set; }
	#endregion
}




[ProtoDerivedFromData(126, typeof(ProtoData))]
[ProtoBuf.ProtoContract]
public class ProtoMapDebris : ProtoData
{
	/// <summary>
	/// Coordinates are held in two separate int arrays under fields 2 and 3. Nothing in this class
	/// ties their lengths together.
	/// </summary>
	public ProtoMapDebris () { }
	// -------------------------------------------------------------------------- PROTO v51
	[ProtoBuf.ProtoMember( 2, IsRequired=true)]
	public int[] xcoords { get; set; }

	[ProtoBuf.ProtoMember( 3, IsRequired=true)]
	public int[] ycoords { get; set; }
	// -------------------------------------------------------------------------- PROTO v51
}


/// <summary>
/// every blob is a grouping of map obstruction areas
/// </summary>
[ProtoDerivedFromData(122, typeof(ProtoData))]
[ProtoBuf.ProtoContract]
public class ProtoMapObstruction : ProtoData
{
	public ProtoMapObstruction () { }
	// -------------------------------------------------------------------------- PROTO v51
	[ProtoBuf.ProtoMember( 2, IsRequired=true)]
	public int[] xcoords { get; set; }

	[ProtoBuf.ProtoMember( 3, IsRequired=true)]
	public int[] ycoords { get; set; }
	// -------------------------------------------------------------------------- PROTO v51
}


/// <summary>
/// |ProtoData | proto id | proto contents |
/// |name: ProtoData | ProtoDataTypeEnum | data: ProtoData |
/// </summary>
[ProtoSkipOverrideCodeGen]
[ProtoDerivedFromData(119, typeof(ProtoData))]
[ProtoBuf.ProtoContract]
public class ProtoMapZone : ProtoData
{
	/// <summary>
	/// The content dictionary maps string keys to raw byte arrays. Its values are opaque to this
	/// class and are stored exactly as deserialized.
	/// </summary>
	public ProtoMapZone () { }
	// -------------------------------------------------------------------------- PROTO v51
	[ProtoBuf.ProtoMember(9)]
	public Dictionary<string, byte[]> content { get; set; }

	[ProtoBuf.ProtoMember(4)]
	public bool isActive { get; set; }
	[ProtoBuf.ProtoMember(2)]
	public string sceneFileName { get; set; }

	[ProtoBuf.ProtoMember(3)]
	public string sceneRootNode { get; set; }

	[ProtoBuf.ProtoMember( 10 )]
	public bool isEverything { get; set; }

	/// <summary>
	/// The tile extent (tilesX, tilesY) and the tile origin (xTileOrigin, yTileOrigin) are plain
	/// ints. No range or sign is enforced on any of them.
	/// </summary>
	[ProtoBuf.ProtoMember(7)]
	public int tilesX { get; set; }
	[ProtoBuf.ProtoMember(8)]
	public int tilesY { get; set; }

	[ProtoBuf.ProtoMember(5)]
	public int xTileOrigin { get; set; }
	[ProtoBuf.ProtoMember(6)]
	public int yTileOrigin { get; set; }
	// -------------------------------------------------------------------------- PROTO v51
}



[ProtoDerivedFromData(114, typeof(ProtoData))]
[ProtoBuf.ProtoContract]
public class ProtoMarketingPopup : ProtoData
{
	/// <summary>
	/// These members are public fields rather than properties. protobuf-net serializes them the
	/// same way, using numbers 2, 3 and 7.
	/// </summary>
	public ProtoMarketingPopup() { }

	[ProtoBuf.ProtoMember( 2 )]
	public ProtoExpression requirements;

	[ProtoBuf.ProtoMember( 3 )]
	public bool retry;

	[ProtoBuf.ProtoMember( 7 )]
	public ProtoExpression action;
}






[ProtoBuf.ProtoContract]
public class ProtoPhase
{
    /// <summary>
    /// Unlike the other records, ProtoPhase does not derive from ProtoData and has no
    /// ProtoDerivedFromData attribute.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    public string name;

    [ProtoBuf.ProtoMember(3)]
    public ProtoEventIntermediateReward[] intermediateRewards;

    [ProtoBuf.ProtoMember(4)]
    public string rewardId;
    
    [ProtoBuf.ProtoMember(5)]
    public int rewardAmount;
    
    [ProtoBuf.ProtoMember(6)]
    public string questId;

    [ProtoBuf.ProtoMember(7)]
    public string hudQuestId;

    [ProtoBuf.ProtoMember(8)]
    public float buyDiscount;
    
    /// <summary>
    /// The field declared here, _quest, backs the quest property further down, not hudQuest, which
    /// sits right after it.
    /// </summary>
    ProtoQuest _quest;
    public ProtoQuest hudQuest
    {
        // The first access looks up the ProtoQuest by hudQuestId and stores it. If the lookup
        // gives null, ?? repeats the lookup on every later access. Once a quest is cached, later
        // changes to hudQuestId are not reflected.
        get { return _hudQuest ?? (_hudQuest = SVProtoDatabase.GetDataByTypeAndId<ProtoQuest>(hudQuestId)); }
    }
    ProtoQuest _hudQuest;
    public ProtoQuest quest
    {
        // Caches the same way as hudQuest but keys the lookup on questId, storing the result in
        // _quest.
        get { return _quest ?? (_quest = SVProtoDatabase.GetDataByTypeAndId<ProtoQuest>(questId)); }
    }

    /// <summary>
    /// The default pair, a null key with amount 0, marks "not yet built", which is why this field
    /// starts out as default.
    /// </summary>
    KeyValuePair<string, int> _reward = default(KeyValuePair<string, int>);
    public KeyValuePair<string, int> reward
    {
        // The first access builds the pair from rewardId and rewardAmount and stores it. For
        // example, with "x" and 5 it caches ("x", 5), and a later change to rewardAmount is not
        // seen. If rewardId is null and rewardAmount is 0, the built pair equals the marker, so it
        // is rebuilt on every access with the same value.
        get { return _reward.Equals(default(KeyValuePair<string, int>)) ? (_reward = new KeyValuePair<string, int>(rewardId, rewardAmount)) : _reward; }
    }
}
