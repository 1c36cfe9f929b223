/*
 * An event record and its helper types, serialized by protobuf-net. ProtoEvent holds phases, start
 * and end time expressions, prefab and dialog names, gem tabs and leaderboard settings under
 * include tag 128. ProtoEventGemTab names a prefab and loads it lazily through SVAssetManager,
 * keeping the loaded object for later reads. ProtoEventIntermediateReward ties a phase name and a
 * required item count to a quest reward. It also carries a claimed flag that lives only in memory.
 */
using ProtoBuf;
using UnityEngine;

[ProtoDerivedFromData(128, typeof(ProtoData))]
[ProtoContract]
public class ProtoEvent : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
    public ProtoPhase[] phases;

	[ProtoMember(4, IsRequired = false)]
    public string buildingPrefabName;

    [ProtoMember(5, IsRequired = false)]
    public ProtoExpression startTime;

    [ProtoMember(6, IsRequired = false)]
    public ProtoExpression endTime;

    [ProtoMember(7, IsRequired = false)]
    public string managerDialogName;

	[ProtoMember(8, IsRequired = false)]
    public string rewardDialogName;

    [ProtoMember(9, IsRequired = false)]
    public string hudPrefab;

    [ProtoMember(13, IsRequired = false)]
    public int levelUnlock;
    
    [ProtoMember(14, IsRequired = false)]
    public string eventBuildingsPrefabNames;

    [ProtoMember(15, IsRequired = false)]
    public string statsId;

    [ProtoMember(16, IsRequired = false)]
    public string lockContentPrefab;

    [ProtoMember(18, IsRequired = false)]
    public ProtoEventGemTab[] gemTabs;

    [ProtoMember(19, IsRequired = false)]
    public string leaderboardKey;

	[ProtoMember(20, IsRequired = false)]
    public string eventClassType;

	[ProtoMember(21, IsRequired = false)]
    public ProtoExpression leaderboardTierSelector;

	[ProtoMember(22, IsRequired = false)]
    public ProtoExpression collectRewardEndTime;

	[ProtoMember(23, IsRequired = false)]
	public string bonusQuestID;
}

[ProtoContract]
public class ProtoEventGemTab
{
    [ProtoMember(1, IsRequired = false)]
	public string name;

    [ProtoMember(2, IsRequired = false)]
	public string icon;

    [ProtoMember(3, IsRequired = false)]
	public string prefab;

	/// <summary>
	/// This field has no ProtoMember attribute, so it is never serialized and is empty after
	/// deserialization.
	/// </summary>
	private GameObject _runtimePrefab;

	/// <summary>
	/// The getter loads on first read and returns the cached object afterwards. A null load result,
	/// or a destroyed object (which Unity's equality treats as null), makes the next read load
	/// again.
	/// </summary>
	public GameObject RuntimePrefab
	{
		get
		{
			if (this._runtimePrefab == null)
			{
				this._runtimePrefab = SVAssetManager.Load<GameObject>(this.prefab);
			}

			return this._runtimePrefab;
		}
	}
}

[ProtoContract]
public class ProtoEventIntermediateReward
{
	[ProtoMember(1, IsRequired = false)]
	public string phaseName;

	[ProtoMember(2, IsRequired = false)]
	public int itemCountRequired;

	[ProtoMember(3, IsRequired = false)]
	public ProtoQuestReward reward;

	/// <summary>
	/// This flag is not serialized, so every deserialized reward starts with it set to false.
	/// </summary>
	public bool runtimeClaimed;
}
