/// <summary>
/// Handler receiving an SVLevelManager and a ProtoLevel together in one call.
/// </summary>
public delegate void LevelUpHandler(SVLevelManager levelManager, ProtoLevel protoLevel);
