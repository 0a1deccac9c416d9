/*
 * The mod's entry point. The server side sends each joining player the server's chat commands over the
 * mod's network channel. The client side loads the config, creates the chat controller and the command
 * registry, hands every chat line to the controller, keeps the overlay open and opens the chat window
 * from three hotkeys, one for each ChatOpenMode.
 */
using ChatUI.Core;
using ChatUI.Hud;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace ChatUI;

public class ChatModSystem : ModSystem
{
    /// <summary>The domain of the mod's lang keys and icons.</summary>
    public const string ModId = "chatui";
    public const string ConfigFile = "chatui.json";

    private HudDialogChatReplacement? _dialog;

    public static ChatModSystem? Instance { get; private set; }
    public ICoreClientAPI? Api { get; private set; }
    /// <summary>Public so that another mod can reach the controller's key hooks.</summary>
    public ChatController? Controller { get; private set; }

    public override void StartServerSide(ICoreServerAPI api)
    {
        var channel = api.Network.RegisterChannel(ModId).RegisterMessageType<CommandListPacket>();
        api.Event.PlayerJoin += player =>
            channel.SendPacket(new CommandListPacket { Commands = CommandEntry.FromCommands(api.ChatCommands) }, player);
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        Instance = this;
        Api = api;
        ChatUiConfig.Instance = api.LoadModConfig<ChatUiConfig>(ConfigFile);
        Controller = new ChatController(api);
        var registry = new CommandRegistry(api);
        api.Network.RegisterChannel(ModId)
            .RegisterMessageType<CommandListPacket>()
            .SetMessageHandler<CommandListPacket>(packet => registry.ServerCommands = packet.Commands);
        api.Event.ChatMessage += Controller.AddMessage;

        new HudChatOverlay(api, Controller).TryOpen();
        _dialog = new HudDialogChatReplacement(api, Controller, registry);

        api.Input.RegisterHotKey("chatui-servercommand", Lang.Get("chatui:hotkey-servercommand"), GlKeys.Slash);
        api.Input.RegisterHotKey("chatui-clientcommand", Lang.Get("chatui:hotkey-clientcommand"), GlKeys.Period);
        api.Input.SetHotKeyHandler("chatdialog", _ => Open(ChatOpenMode.Normal));
        api.Input.SetHotKeyHandler("chatui-servercommand", _ => Open(ChatOpenMode.ServerCommand));
        api.Input.SetHotKeyHandler("chatui-clientcommand", _ => Open(ChatOpenMode.ClientCommand));
    }

    /// <summary>Opens the chat window with the mode's prefix in its input.</summary>
    private bool Open(ChatOpenMode mode)
    {
        Controller!.IsDialogOpen = true;
        Controller.OpenWithPrefix(mode switch
        {
            ChatOpenMode.ServerCommand => "/",
            ChatOpenMode.ClientCommand => ".",
            _ => "",
        });
        _dialog!.TryOpen();
        return true;
    }
}
