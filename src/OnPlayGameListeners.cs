/// <summary>
/// Gets each message of the plug-in's global listener: its type (the event's name) and the message.
/// </summary>
public interface OnPlayGameGlobalListener
{
    void OnPlayGameMessage(string type, SDKMessage message);
}

/// <summary>
/// Gets each message about a game's room: its type (the event's name) and the message.
/// </summary>
public interface OnPlayGameListener
{
    void OnPlayGameMessage(string type, SDKMessage message);
}
