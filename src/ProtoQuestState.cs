/// <summary>
/// Quest states Idle, Active and Complete, numbered 0, 1 and 2.
/// </summary>
public enum ProtoQuestState
{
	Idle = 0, 
	Active,
	Complete
}
