/*
 * Keeps the chat for the widgets: every received line as a ChatMessage, the channel tabs with their
 * unread counts and the active channel, the history of sent lines, and the prefix a hotkey opened the
 * window with. Widgets listen to it as a change notifier. OnMessageAdded and OnDialogOpened carry single
 * events, and the two key-down events let another mod read or change the chat input.
 */
using System.Text.RegularExpressions;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace ChatUI.Core;

public class ChatController : ChangeNotifier {
    /// <summary>The game sends a player's line as "&lt;strong&gt;NAME:&lt;/strong&gt; TEXT".</summary>
    private static readonly Regex PlayerLine = new("^<strong>(.+?):</strong> ?(.*)$", RegexOptions.Singleline);

    private readonly ICoreClientAPI _capi;
    private readonly List<ChatMessage> _messages = [];
    private readonly List<int> _tabs = [GlobalConstants.GeneralChatGroup];
    private readonly Dictionary<int, int> _unread = [];
    private readonly List<string> _history = [];
    /// <summary>Where the history walk stands; equal to the history's length when it is past the newest line.</summary>
    private int _historyIndex;
    private int _nextId;

    public ChatController(ICoreClientAPI capi) {
        _capi = capi;
    }

    public IReadOnlyList<int> Tabs => _tabs;
    public int ActiveChannel { get; private set; } = GlobalConstants.GeneralChatGroup;
    /// <summary>Set by the mod when it opens the window, cleared by the window when it closes.</summary>
    public bool IsDialogOpen { get; set; }
    /// <summary>A prefix that arrived while no window state listened; the state takes it on its first build.</summary>
    public string? PendingPrefix { get; private set; }

    public event Action<ChatMessage>? OnMessageAdded;
    public event Action<string>? OnDialogOpened;
    public event Action<int, TextEditingController>? OnChatKeyDownPre;
    public event Action<TextEditingController>? OnChatKeyDownPost;

    /// <summary>
    /// Takes a chat line from the game. A line for a channel without a tab adds one, and a line for another
    /// channel than the active one counts as unread there; lines for all groups do neither.
    /// </summary>
    public void AddMessage(int groupId, string message, EnumChatType chatType, string data) {
        var playerLine = PlayerLine.Match(message);
        var msg = new ChatMessage {
            Id = _nextId++,
            Sender = playerLine.Success ? playerLine.Groups[1].Value : Lang.Get("chatui:sender-system"),
            Message = playerLine.Success ? playerLine.Groups[2].Value : message,
            Timestamp = DateTime.Now,
            ChatType = chatType,
            GroupId = groupId,
        };
        _messages.Add(msg);

        if (groupId != GlobalConstants.AllChatGroups) {
            if (!_tabs.Contains(groupId)) {
                _tabs.Add(groupId);
            }
            if (groupId != ActiveChannel) {
                _unread[groupId] = GetUnreadCount(groupId) + 1;
            }
        }

        OnMessageAdded?.Invoke(msg);
        NotifyListeners();
    }

    /// <summary>The channel's lines and those sent to all groups, newest first.</summary>
    public IEnumerable<ChatMessage> GetMessagesForChannel(int channel) =>
        _messages.Where(m => m.GroupId == channel || m.GroupId == GlobalConstants.AllChatGroups).Reverse();

    public int GetUnreadCount(int channel) => _unread.GetValueOrDefault(channel);

    /// <summary>The general group, each group of the local player, then every channel a line arrived on.</summary>
    public IEnumerable<int> GetAvailableChannels() =>
        new[] { GlobalConstants.GeneralChatGroup }
            .Concat(_capi.World.Player.Groups.Select(g => g.GroupUid))
            .Concat(_messages.Select(m => m.GroupId).Where(id => id != GlobalConstants.AllChatGroups))
            .Distinct();

    public void SetActiveChannel(int channel) {
        if (!_tabs.Contains(channel)) {
            _tabs.Add(channel);
        }
        ActiveChannel = channel;
        _unread.Remove(channel);
        NotifyListeners();
    }

    /// <summary>Removes a tab. When it was the active one, the first tab left becomes active.</summary>
    public void UnpinChannel(int channel) {
        _tabs.Remove(channel);
        _unread.Remove(channel);
        if (channel == ActiveChannel && _tabs.Count > 0) {
            ActiveChannel = _tabs[0];
        }
        NotifyListeners();
    }

    public string GetGroupName(int channel) {
        if (channel == GlobalConstants.GeneralChatGroup) {
            return Lang.Get("chatui:channel-general");
        }
        if (channel == GlobalConstants.ServerInfoChatGroup) {
            return Lang.Get("chatui:channel-server-info");
        }
        return _capi.World.Player.Groups.FirstOrDefault(g => g.GroupUid == channel)?.GroupName ?? channel.ToString();
    }

    /// <summary>Hands the prefix to the listening window state, or keeps it until one listens.</summary>
    public void OpenWithPrefix(string prefix) {
        if (OnDialogOpened != null) {
            OnDialogOpened(prefix);
        } else {
            PendingPrefix = prefix;
        }
    }

    public void ClearPendingPrefix() => PendingPrefix = null;

    /// <summary>Keeps the line in the history, then runs a '.' line as a client command or sends it to the server.</summary>
    public void SendMessage(string text) {
        _history.Add(text);
        _historyIndex = _history.Count;
        if (text.StartsWith('.')) {
            _capi.TriggerChatMessage(text);
        } else {
            _capi.SendChatMessage(text, ActiveChannel);
        }
    }

    /// <summary>The next older sent line, or null when none is older.</summary>
    public string? HistoryPrevious() => _historyIndex > 0 ? _history[--_historyIndex] : null;

    /// <summary>The next newer sent line, or null once past the newest.</summary>
    public string? HistoryNext() {
        if (_historyIndex >= _history.Count - 1) {
            _historyIndex = _history.Count;
            return null;
        }
        return _history[++_historyIndex];
    }

    public void FireChatKeyDownPre(int keyCode, TextEditingController input) => OnChatKeyDownPre?.Invoke(keyCode, input);

    public void FireChatKeyDownPost(TextEditingController input) => OnChatKeyDownPost?.Invoke(input);
}
