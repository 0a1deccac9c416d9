/*
 * The interactive chat window: a draggable, resizable dialog hosting the full chat widget. Its
 * size and position are restored from the mod config when the window is built and written back to
 * chatui.json when it closes. Closing also clears the controller's IsDialogOpen flag.
 */
using ChatUI.Core;
using ChatUI.Widgets.Chat;
using Gui;
using Gui.Widgets.Framework;
using OpenTK.Mathematics;
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace ChatUI.Hud;

public class HudDialogChatReplacement : GuiBase
{
    private readonly ChatController _controller;
    private readonly CommandRegistry _commandRegistry;

    public HudDialogChatReplacement(ICoreClientAPI capi, ChatController controller, CommandRegistry registry) : base(capi)
    {
        _controller = controller;
        _commandRegistry = registry;
    }

    public override double InputOrder => 1.1;

    public override EnumDialogType DialogType => EnumDialogType.Dialog;

    // No hotkey of its own.
    public override string ToggleKeyCombinationCode => null;

    protected override float GetUiScale()
        => base.GetUiScale() * (ChatUiConfig.Instance?.ChatUiScale ?? 1f);

    /// <summary>
    /// Takes over all input only while some widget holds primary focus. Without focus, input is not
    /// captured by this dialog.
    /// </summary>
    public override bool CaptureAllInputs() => FocusManager.PrimaryFocus != null;

    protected override WindowConfig CreateWindowConfig()
    {
        var config = ChatUiConfig.Instance;
        // By default the window sits 20 units from the left and 440 above the bottom, in
        // GUI-scaled units. With the default 400 height, that leaves a 40-unit gap below it.
        var defaultPos = new Vector2(20, capi.Render.FrameHeight / RuntimeEnv.GUIScale - 440);
        return new WindowConfig
        {
            Resizable = true,
            Draggable = true,
            Size = new Vector2(config?.WindowWidth ?? 480, config?.WindowHeight ?? 400),
            MinSize = new Vector2(360, 280),
            Position = config is { PositionSaved: true }
                ? new Vector2(config.WindowX, config.WindowY)
                : defaultPos
        };
    }

    /// <summary>
    /// The close callback lets the widget close this dialog itself through TryClose.
    /// </summary>
    protected override Widget Build() => new ChatWidget(capi, _controller, _commandRegistry, () => TryClose());

    public override void OnGuiClosed()
    {
        var config = ChatUiConfig.Instance;
        // With no config loaded yet, a fresh one is created and made the shared instance, so the
        // saved layout is reused on the next open.
        if (config == null)
        {
            config = new ChatUiConfig();
            ChatUiConfig.Instance = config;
        }
        // Setting this makes CreateWindowConfig use the stored coordinates instead of the default
        // position.
        config.PositionSaved = true;
        config.WindowX = WindowPos.X;
        config.WindowY = WindowPos.Y;
        config.WindowWidth = WindowSize.X;
        config.WindowHeight = WindowSize.Y;
        capi.StoreModConfig(config, ChatModSystem.ConfigFile);
        _controller.IsDialogOpen = false;
        base.OnGuiClosed();
    }
}
