/// <summary>
/// Thin static wrappers over the quest manager for the small-farm guide quests. Lookups by id treat
/// a missing quest as null. GetUnConmletedQuest checks the four guide ids from 2 to 5 in order and
/// returns the first quest that exists and isn't complete, or null if none qualifies.
/// </summary>
public class TinyFarmGuideManager
{
    public static void StartQuest(string id)
    {
        ProtoQuest q = SVQuestManager.Instance.GetQuest(id);
        if (!IsNullref(q))
        {
            SVQuestManager.Instance.StartQuest(q);
        }
    }
    public static void StartQuest(ProtoQuest quest)
    {
        SVQuestManager.Instance.StartQuest(quest);
    }
    public static void CompleteQuest(ProtoQuest quest)
    {
        SVQuestManager.Instance.CompleteQuest(quest, true);
    }
    /// <summary>
    /// Returns true only for a quest that exists and isn't complete. In every other case the out
    /// value is null.
    /// </summary>
    private static bool GetQuest(string id, out ProtoQuest quest)
    {
        quest = SVQuestManager.Instance.GetQuest(id);
        if (!IsNullref(quest))
        {
            if(quest.runtimeState != ProtoQuestState.Complete)
            {
                return true;
            }
            quest = null;
            return false;
        }
        return false;
    }

    public static bool IsQuestCompleted(ProtoQuest quest)
    {
        // A null quest here throws, unlike the id overload.
        return quest.runtimeState == ProtoQuestState.Complete;
    }

    public static bool IsQuestCompleted(string id)
    {
        ProtoQuest q = SVQuestManager.Instance.GetQuest(id);
        return !IsNullref(q) && q.runtimeState == ProtoQuestState.Complete;
    }

    public static ProtoQuest GetUnConmletedQuest()
    {
        ProtoQuest q = null;
        if (GetQuest(TinyFarmGuideid.tinyGuide2, out q))
        {
            return q;
        }
        if (GetQuest(TinyFarmGuideid.tinyGuide3, out q))
        {
            return q;
        }
        if (GetQuest(TinyFarmGuideid.tinyGuide4, out q))
        {
            return q;
        }
        if (GetQuest(TinyFarmGuideid.tinyGuide5, out q))
        {
            return q;
        }
        return q;
    }
    private static bool IsNullref(ProtoQuest q)
    {
        // Compares the reference directly, so an equality operator defined on the type isn't used.
        return System.Object.ReferenceEquals(q, null);
    }
}
public class TinyFarmGuideid
{
    public const string tinyGuide2 = "QST_FTUE_Rangeland_02";
    public const string tinyGuide3 = "QST_FTUE_Rangeland_03";
    public const string tinyGuide4 = "QST_FTUE_Rangeland_04";
    public const string tinyGuide5 = "QST_FTUE_Rangeland_05";
}
