// Stand-in for the game's API (Vintagestory.API.Client): the client API parts the mod and the widget library
// call, the dialog base class, key codes and chat links. The game stand-in (stubs/Game) implements the interfaces.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client;

public interface ICoreClientAPI : ICoreAPI
{
    IRenderAPI Render { get; }
    IClientWorldAccessor World { get; }
    IClientEventAPI Event { get; }
    IInputAPI Input { get; }
    IClientNetworkAPI Network { get; }
    IGuiAPI Gui { get; }
    /// <summary>Sends a chat line to the server, in the given chat group.</summary>
    void SendChatMessage(string message, int groupId, string? data = null);
    /// <summary>Handles a chat line as if the player typed it: a '.' line runs as a client command.</summary>
    void TriggerChatMessage(string message);
}

public interface IRenderAPI
{
    int FrameHeight { get; }
}

public interface IClientWorldAccessor
{
    IClientPlayer Player { get; }
    IPlayer[] AllOnlinePlayers { get; }
}

public interface IClientPlayer : IPlayer { }

public delegate void ChatLineDelegate(int groupId, string message, EnumChatType chattype, string data);

public interface IClientEventAPI
{
    event ChatLineDelegate ChatMessage;
}

public enum HotkeyType { HelpAndOverlays, MouseModifiers, GUIOrOtherControls }

public class KeyCombination
{
    public int KeyCode;
}

public interface IInputAPI
{
    void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.GUIOrOtherControls);
    void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler);
}

public delegate void NetworkServerMessageHandler<T>(T packet);

public interface IClientNetworkAPI
{
    IClientNetworkChannel RegisterChannel(string channelName);
}

public interface IClientNetworkChannel
{
    IClientNetworkChannel RegisterMessageType<T>();
    IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler);
}

public interface IGuiAPI
{
    /// <summary>The dialogs now open, in the order they were opened.</summary>
    List<GuiDialog> OpenedGuis { get; }
    void OpenLink(string href);
}

public enum EnumDialogType { Dialog, HUD }

public class KeyEvent
{
    public int KeyCode { get; set; }
    public char KeyChar { get; set; }
    public bool AltPressed { get; set; }
    public bool Handled { get; set; }
}

public enum GlKeys
{
    Unknown = 0,
    Up = 45,
    Down = 46,
    Enter = 49,
    Escape = 50,
    Space = 51,
    Tab = 52,
    BackSpace = 53,
    A = 83,
    Number0 = 109,
    Period = 127,
    Slash = 128,
}

public abstract class GuiDialog
{
    protected ICoreClientAPI capi;
    protected bool opened;

    public GuiDialog(ICoreClientAPI capi) => this.capi = capi;

    public virtual EnumDialogType DialogType => EnumDialogType.Dialog;
    public abstract string ToggleKeyCombinationCode { get; }
    public virtual double InputOrder => 0.5;
    public virtual bool CaptureAllInputs() => false;
    public virtual bool ShouldReceiveKeyboardEvents() => true;
    public virtual bool ShouldReceiveMouseEvents() => true;
    public virtual bool IsOpened() => opened;

    public virtual bool TryOpen()
    {
        if (opened) return false;
        opened = true;
        capi.Gui.OpenedGuis.Add(this);
        OnGuiOpened();
        return true;
    }

    public virtual bool TryClose()
    {
        if (!opened) return false;
        opened = false;
        capi.Gui.OpenedGuis.Remove(this);
        OnGuiClosed();
        return true;
    }

    public virtual void OnGuiOpened() { }
    public virtual void OnGuiClosed() { }
    public virtual void OnRenderGUI(float deltaTime) { }
    public virtual void OnKeyDown(KeyEvent args) { }
    public virtual void OnKeyPress(KeyEvent args) { }
}

public class CairoFont
{
    public static CairoFont SmallTextInput() => new();
}

public class LinkTextComponent
{
    private readonly ICoreClientAPI? api;
    public string? Href;

    public LinkTextComponent(ICoreClientAPI? api, string displayText, CairoFont font) => this.api = api;

    public LinkTextComponent SetHref(string href)
    {
        Href = href;
        return this;
    }

    /// <summary>Hands the link to the game.</summary>
    public void Trigger() => api?.Gui.OpenLink(Href!);
}
