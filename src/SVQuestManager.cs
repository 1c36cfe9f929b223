using UnityEngine;

/// <summary>
/// The player's quests, as the config data holds them.
/// </summary>
public class SVQuestManager : MonoBehaviour
{
	public static SVQuestManager Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	public ProtoQuest GetQuest(string id)
	{
		return SVProtoDatabase.GetDataByTypeAndId<ProtoQuest>(id);
	}

	public void StartQuest(ProtoQuest quest)
	{
		if (quest.runtimeState == ProtoQuestState.Idle)
			quest.runtimeState = ProtoQuestState.Active;
	}

	/// <summary>
	/// force completes a quest that was not started.
	/// </summary>
	public void CompleteQuest(ProtoQuest quest, bool force)
	{
		if (force || quest.runtimeState == ProtoQuestState.Active)
			quest.runtimeState = ProtoQuestState.Complete;
	}
}
