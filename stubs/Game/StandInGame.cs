// Stand-in for the game itself, as in singleplayer: a server side and a client side in one process, each with
// its own instance of every mod system of the widget library and the mod. It plays a script, one command a
// line, runs one frame (1/60 s) after each line, and prints what reaches it. README.md lists the commands.
using System.Globalization;
using System.Text.Json;
using ChatUI;
using Gui;
using OpenTK.Mathematics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace StandIn;

public class StandInGame(string dataFolder, TextWriter output)
{
    private const float FrameSeconds = 1f / 60;

    private readonly ChatCommands _serverCommands = new("/");
    private readonly ChatCommands _clientCommands = new(".");
    private readonly List<PlayerGroupMembership> _groups = [];
    private ServerApi? _server;

    public string DataFolder { get; } = dataFolder;
    public List<Player> Players { get; } = [];
    public Player LocalPlayer => Players[0];
    public ClientApi Client { get; private set; } = null!;

    public void Print(string line) => output.WriteLine(line);

    public void Run(TextReader script)
    {
        while (script.ReadLine() is { } line) Execute(line);
    }

    public void Execute(string line)
    {
        if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#')) return;
        var space = line.IndexOf(' ');
        var word = space < 0 ? line : line[..space];
        var rest = space < 0 ? "" : line[(space + 1)..];
        var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (word)
        {
            case "player": Players.Add(new Player(rest.Trim())); break;
            case "group": _groups.Add(new PlayerGroupMembership { GroupUid = int.Parse(args[0]), GroupName = string.Join(" ", args[1..]) }); break;
            case "command": AddCommand(rest); break;
            case "start": Start(); break;
            case "chat": Client.DeliverChatLine(int.Parse(args[0]), Tail(rest, 2), Enum.Parse<EnumChatType>(args[1])); break;
            case "say": Say(args[0], int.Parse(args[1]), Tail(rest, 2)); break;
            case "hotkey": if (!Client.PressHotKey(rest.Trim())) Print("no handler for hotkey " + rest.Trim()); break;
            case "type": foreach (var c in rest) PressKey(KeyCodeOf(c), c, false); break;
            case "key": PressKey((int)Enum.Parse<GlKeys>(args[0] == "Backspace" ? "BackSpace" : args[0]), null, args.Contains("alt")); break;
            case "tap": if (!MouseWindows().Any(w => w.Tap(rest))) Print("nothing shows " + rest); break;
            case "hover": if (!MouseWindows().Any(w => w.Hover(rest))) Print("nothing shows " + rest); break;
            case "tick": for (var i = 0; i < Math.Round(Number(args[0]) / FrameSeconds); i++) Frame(); break;
            case "window": ChatWindow()?.MoveAndResize(new Vector2(Number(args[0]), Number(args[1])), new Vector2(Number(args[2]), Number(args[3]))); break;
            case "close": ChatWindow()?.TryClose(); break;
            case "screen": foreach (var window in OpenWindows()) Print(window.Render()); break;
            default: Print("unknown command: " + line); break;
        }
        Frame();
    }

    private static string Tail(string rest, int skipWords) => string.Join(" ", rest.Split(' ').Skip(skipWords));

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>"command server land claim | Claims land": a command path, then an optional description.</summary>
    private void AddCommand(string rest)
    {
        var parts = rest.Split('|', 2);
        var words = parts[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        (words[0] == "server" ? _serverCommands : _clientCommands).Add(words[1..], parts.Length > 1 ? parts[1].Trim() : "");
    }

    /// <summary>Loads the mod (it needs its modinfo.json), starts every mod system on both sides, then the local player joins.</summary>
    private void Start()
    {
        var modInfo = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "modinfo.json")));
        Print("loaded mod " + modInfo.RootElement.GetProperty("modid").GetString());
        LocalPlayer.Groups = [.. _groups];
        _server = new ServerApi(this, _serverCommands);
        Client = new ClientApi(this, _clientCommands);
        var systemTypes = new[] { typeof(GuiModSystem).Assembly, typeof(ChatModSystem).Assembly }
            .SelectMany(a => a.GetTypes())
            .Where(t => t.IsSubclassOf(typeof(ModSystem)) && !t.IsAbstract)
            .ToList();
        foreach (var type in systemTypes)
        {
            var system = (ModSystem)Activator.CreateInstance(type)!;
            system.Start(_server);
            system.StartServerSide(_server);
        }
        foreach (var type in systemTypes)
        {
            var system = (ModSystem)Activator.CreateInstance(type)!;
            system.Start(Client);
            system.StartClientSide(Client);
        }
        _server.Join(LocalPlayer);
    }

    /// <summary>A player's line, broadcast the way the game formats it.</summary>
    private void Say(string name, int groupId, string text) =>
        Client.DeliverChatLine(groupId, $"<strong>{name}:</strong> {text}",
            name == LocalPlayer.PlayerName ? EnumChatType.OwnMessage : EnumChatType.OthersMessage);

    /// <summary>A chat line the client sent: a plain line is broadcast back as the local player's.</summary>
    internal void ServerGotChatLine(string message, int groupId)
    {
        Print($"server got [group {groupId}]: {message}");
        if (!message.StartsWith('/')) Say(LocalPlayer.PlayerName, groupId, message);
    }

    private IEnumerable<GuiBase> OpenWindows() => Client.OpenedGuis.OfType<GuiBase>().ToList();

    private IEnumerable<GuiBase> MouseWindows() => OpenWindows().Where(w => w.ShouldReceiveMouseEvents());

    private GuiBase? ChatWindow() => OpenWindows().FirstOrDefault(w => w.DialogType == EnumDialogType.Dialog);

    private void Frame()
    {
        foreach (var window in Client?.OpenedGuis.ToList() ?? []) window.OnRenderGUI(FrameSeconds);
    }

    /// <summary>A key goes to the open windows that take keys; a typed character follows its key down.</summary>
    private void PressKey(int keyCode, char? typed, bool alt)
    {
        foreach (var window in Client.OpenedGuis.Where(w => w.ShouldReceiveKeyboardEvents()).ToList())
        {
            var down = new KeyEvent { KeyCode = keyCode, AltPressed = alt };
            window.OnKeyDown(down);
            if (typed != null) window.OnKeyPress(new KeyEvent { KeyChar = typed.Value });
            if (down.Handled) return;
        }
    }

    private static int KeyCodeOf(char c) => (int)(c switch
    {
        >= 'a' and <= 'z' => GlKeys.A + (c - 'a'),
        >= 'A' and <= 'Z' => GlKeys.A + (c - 'A'),
        >= '0' and <= '9' => GlKeys.Number0 + (c - '0'),
        ' ' => GlKeys.Space,
        '/' => GlKeys.Slash,
        '.' => GlKeys.Period,
        _ => GlKeys.Unknown,
    });
}
