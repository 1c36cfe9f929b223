/// <summary>
/// Quest dialog types, quest event types, special event check results and priorities; each enum
/// numbers its members from 0 in declaration order.
/// </summary>
public enum SVQuestDialogType
{
    INTRO,
    ACTIVE,
    EXPIRING,
    COMPLETE,
    EXPIRED
}

public enum SVQuestEventType
{
    EXPIRING,
    INTRO,
    COMPLETE,
    PROGRESS,
    EXPIRED,
    ACTIVE,
    ADDED,
    NONE
}




public enum SVSpecialEventDoubleCheckResult {
    INVALID_DROP,
    INVALID_RETRY,
    VALID
}

public enum SVSpecialEventPriority
{
    MARKETING,
    EXPIRING_QUEST,
    COMPLETE_QUEST,
    NEW_QUEST,
    EXPIRED_QUEST
}
