/*
 * One received chat line as the chat window and the overlay show it: who sent it, its text, when it
 * arrived, its chat type and its chat group. Id counts up in arrival order and keys the rows showing it.
 */
using Vintagestory.API.Common;

namespace ChatUI.Core;

public class ChatMessage {
    public int Id { get; init; }
    public string Message { get; init; } = "";
    public string Sender { get; init; } = "";
    public DateTime Timestamp { get; init; }
    public EnumChatType ChatType { get; init; }
    public int GroupId { get; init; }
}
