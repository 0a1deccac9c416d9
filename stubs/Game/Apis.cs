// Stand-in for the game's client and server: implements the API interfaces the mods call, in one process.
// Packets between the two sides are really serialized with protobuf-net; mod configs are JSON files in the
// data folder.
using System.Collections;
using System.Text.Json;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace StandIn;

public class Player(string name) : IClientPlayer, IServerPlayer
{
    public string PlayerName { get; } = name;
    public PlayerGroupMembership[] Groups { get; set; } = [];
}

public class ChatCommand(string name, string callSyntax) : IChatCommand
{
    public string Name { get; } = name;
    public string Description { get; set; } = "";
    public string CallSyntax { get; } = callSyntax;
    public Dictionary<string, IChatCommand> AllSubcommands { get; } = [];
}

/// <summary>The commands one side knows; a command's call syntax is its path after the side's prefix.</summary>
public class ChatCommands(string prefix) : IChatCommandApi
{
    private readonly Dictionary<string, IChatCommand> _commands = [];

    public void Add(IReadOnlyList<string> path, string description)
    {
        var level = _commands;
        ChatCommand? command = null;
        for (var i = 0; i < path.Count; i++)
        {
            if (!level.TryGetValue(path[i], out var found))
                level[path[i]] = found = new ChatCommand(path[i], prefix + string.Join(" ", path.Take(i + 1)));
            command = (ChatCommand)found;
            level = command.AllSubcommands;
        }
        if (command != null && description.Length > 0) command.Description = description;
    }

    public IEnumerator<KeyValuePair<string, IChatCommand>> GetEnumerator() => _commands.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class ApiBase(StandInGame game, ChatCommands commands) : ICoreAPI
{
    protected readonly StandInGame Game = game;

    public IChatCommandApi ChatCommands { get; } = commands;

    public T LoadModConfig<T>(string filename)
    {
        var path = Path.Combine(Game.DataFolder, filename);
        return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path))! : default!;
    }

    public void StoreModConfig<T>(T jsonSerializeableData, string filename)
    {
        Directory.CreateDirectory(Game.DataFolder);
        File.WriteAllText(Path.Combine(Game.DataFolder, filename),
            JsonSerializer.Serialize(jsonSerializeableData, new JsonSerializerOptions { WriteIndented = true }));
    }
}

public class ServerApi(StandInGame game, ChatCommands commands) : ApiBase(game, commands),
    ICoreServerAPI, IServerEventAPI, IServerNetworkAPI
{
    public IServerEventAPI Event => this;
    public IServerNetworkAPI Network => this;
    public event PlayerDelegate? PlayerJoin;

    public IServerNetworkChannel RegisterChannel(string channelName) => new ServerChannel(channelName, Game);

    internal void Join(IServerPlayer player) => PlayerJoin?.Invoke(player);
}

public class ServerChannel(string name, StandInGame game) : IServerNetworkChannel
{
    private readonly HashSet<Type> _types = [];

    public IServerNetworkChannel RegisterMessageType<T>()
    {
        _types.Add(typeof(T));
        return this;
    }

    /// <summary>Serializes the packet and delivers it to the client when the local player is among the players.</summary>
    public void SendPacket<T>(T message, params IServerPlayer[] players)
    {
        if (!_types.Contains(typeof(T))) throw new InvalidOperationException($"{typeof(T).Name} is not registered on channel {name}");
        using var stream = new MemoryStream();
        Serializer.Serialize(stream, message);
        if (players.Contains(game.LocalPlayer)) game.Client.Receive<T>(name, stream.ToArray());
    }
}

public class ClientApi(StandInGame game, ChatCommands commands) : ApiBase(game, commands),
    ICoreClientAPI, IRenderAPI, IClientWorldAccessor, IClientEventAPI, IInputAPI, IClientNetworkAPI, IGuiAPI
{
    private readonly Dictionary<string, ClientChannel> _channels = [];
    private readonly Dictionary<string, ActionConsumable<KeyCombination>?> _hotkeys = new() { ["chatdialog"] = null };

    public IRenderAPI Render => this;
    public IClientWorldAccessor World => this;
    public IClientEventAPI Event => this;
    public IInputAPI Input => this;
    public IClientNetworkAPI Network => this;
    public IGuiAPI Gui => this;

    /// <summary>
    /// This stub always reports 1080, while the game reports the height of the actual window.
    /// </summary>
    public int FrameHeight => 1080;
    public IClientPlayer Player => Game.LocalPlayer;
    public IPlayer[] AllOnlinePlayers => [.. Game.Players];
    public List<GuiDialog> OpenedGuis { get; } = [];
    public event ChatLineDelegate? ChatMessage;

    public void SendChatMessage(string message, int groupId, string? data = null) => Game.ServerGotChatLine(message, groupId);
    /// <summary>
    /// The game runs the line as a client command. This stub only prints it.
    /// </summary>
    public void TriggerChatMessage(string message) => Game.Print("client command: " + message);
    public void OpenLink(string href) => Game.Print("link: " + href);

    /// <summary>
    /// The name, key and hotkey type are ignored in this stub, so no key press ever reaches a
    /// handler, and handlers run only through PressHotKey. The game binds the hotkey to the given
    /// key.
    /// </summary>
    public void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.GUIOrOtherControls) =>
        _hotkeys.TryAdd(hotkeyCode, null);

    public void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler) => _hotkeys[hotkeyCode] = handler;

    /// <summary>Presses a hotkey; answers false when no handler took it.</summary>
    internal bool PressHotKey(string code) => _hotkeys.GetValueOrDefault(code)?.Invoke(new KeyCombination()) ?? false;

    public IClientNetworkChannel RegisterChannel(string channelName) => _channels[channelName] = new ClientChannel();

    internal void Receive<T>(string channelName, byte[] data)
    {
        if (_channels.TryGetValue(channelName, out var channel)) channel.Receive<T>(data);
    }

    internal void DeliverChatLine(int groupId, string message, EnumChatType type) => ChatMessage?.Invoke(groupId, message, type, "");
}

public class ClientChannel : IClientNetworkChannel
{
    private readonly Dictionary<Type, Delegate> _handlers = [];

    public IClientNetworkChannel RegisterMessageType<T>() => this;

    public IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler)
    {
        _handlers[typeof(T)] = handler;
        return this;
    }

    internal void Receive<T>(byte[] data)
    {
        if (_handlers.TryGetValue(typeof(T), out var handler))
            ((NetworkServerMessageHandler<T>)handler)(Serializer.Deserialize<T>(new MemoryStream(data)));
    }
}
