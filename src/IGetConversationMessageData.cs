/*
 * Supplies a conversation message's text and a metadata dictionary keyed by string.
 */
using System.Collections.Generic;

public interface IGetConversationMessageData
{
    Dictionary<string, object> GetMetadata();
    string GetText();
}
