// Stand-in for the widget library's window host (Gui): GuiBase is a game dialog that mounts its widget tree on
// first open and keeps it, runs its tickers and rebuilds on each frame, routes keys to the focused text
// field, and shows itself as text. Taps and hovers are aimed at shown text, since nothing is laid out.
using System.Globalization;
using Gui.Rendering.Text;
using Gui.Widgets.Basic;
using Gui.Widgets.Events;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using OpenTK.Mathematics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Gui;

public static class FocusManager
{
    public static FocusNode? PrimaryFocus { get; internal set; }
}

public class WindowConfig
{
    public bool Resizable { get; init; }
    public bool Draggable { get; init; }
    public Vector2 Size { get; init; }
    public Vector2 MinSize { get; init; }
    public Vector2 Position { get; init; }
}

/// <summary>The library's mod system: keeps the client API for widgets that need the game.</summary>
public class GuiModSystem : ModSystem
{
    public static GuiModSystem? Instance { get; private set; }
    public ICoreClientAPI? Capi { get; private set; }

    public override void StartClientSide(ICoreClientAPI api)
    {
        Instance = this;
        Capi = api;
    }
}

public abstract class GuiBase(ICoreClientAPI capi) : GuiDialog(capi)
{
    private readonly BuildOwner _owner = new();
    private Element? _root;
    private WindowConfig _config = new();
    private Element? _hovered;
    private bool _keyDownHandled;

    public Vector2 WindowPos { get; set; }
    public Vector2 WindowSize { get; set; }
    public override string ToggleKeyCombinationCode => null!;

    protected abstract WindowConfig CreateWindowConfig();
    protected abstract Widget Build();
    protected virtual void OnShrinkWrapLayoutCompleted() { }
    protected virtual float GetUiScale() => RuntimeEnv.GUIScale;

    public override void OnGuiOpened()
    {
        _config = CreateWindowConfig();
        WindowPos = _config.Position;
        WindowSize = _config.Size;
        _root ??= _owner.MountRoot(Build());
        Layout();
    }

    public override void OnRenderGUI(float deltaTime)
    {
        _owner.GetTickerProvider().Tick(TimeSpan.FromSeconds(deltaTime));
        Layout();
    }

    private void Layout()
    {
        _owner.FlushBuild();
        OnShrinkWrapLayoutCompleted();
    }

    /// <summary>Drags and resizes the window as its config allows, no smaller than its minimum size.</summary>
    public void MoveAndResize(Vector2 position, Vector2 size)
    {
        if (_config.Draggable) WindowPos = position;
        if (_config.Resizable) WindowSize = new(Math.Max(size.X, _config.MinSize.X), Math.Max(size.Y, _config.MinSize.Y));
    }

    private TextField? FocusedField() => _root?.DescendantsAndSelf().Select(e => e.Widget).OfType<TextField>()
        .FirstOrDefault(f => f.FocusNode.HasFocus);

    public override void OnKeyDown(KeyEvent args)
    {
        args.Handled = FocusedField()?.KeyDown(args.KeyCode, args.AltPressed) ?? false;
        if (!args.Handled && args.KeyCode == (int)GlKeys.Escape) args.Handled = TryClose();
        _keyDownHandled = args.Handled;
        Layout();
    }

    public override void OnKeyPress(KeyEvent args)
    {
        if (_keyDownHandled) return;
        FocusedField()?.KeyPress(args.KeyChar);
        Layout();
    }

    /// <summary>Taps the innermost tappable widget (or link) around the shown line that matches text.</summary>
    public bool Tap(string text)
    {
        var (line, href) = Find(text);
        if (line == null) return false;
        if (href != null) ((VtmlText)line.Element.Widget).OnLinkTap?.Invoke(href);
        else Ancestors(line.Element).Select(e => e.Widget).OfType<GestureDetector>().FirstOrDefault(g => g.OnTap != null)
            ?.OnTap!(new PointerEvent());
        Layout();
        return true;
    }

    /// <summary>Moves the pointer onto the innermost hover-aware widget around the shown line that matches text.</summary>
    public bool Hover(string text)
    {
        var (line, _) = Find(text);
        var target = line == null ? null : Ancestors(line.Element).FirstOrDefault(e => e.Widget is IHoverTarget { OnEnter: not null });
        if (target != _hovered)
        {
            (_hovered?.Widget as IHoverTarget)?.OnExit?.Invoke(new PointerEvent());
            _hovered = target;
            (target?.Widget as IHoverTarget)?.OnEnter?.Invoke(new PointerEvent());
        }
        Layout();
        return line != null;
    }

    private static IEnumerable<Element> Ancestors(Element element)
    {
        for (Element? e = element; e != null; e = e.Parent) yield return e;
    }

    /// <summary>The first shown line equal to text (or a link or icon file named so), else the first containing it.</summary>
    private (ShownLine? Line, string? Href) Find(string text)
    {
        var lines = _root == null ? [] : TextRenderer.Render(_root);
        foreach (var line in lines)
        {
            if (line.Text == text || line.IconFile == text) return (line, null);
            foreach (var link in line.Links)
                if (link.Text == text) return (line, link.Href);
        }
        foreach (var line in lines)
            if (line.Text.Contains(text)) return (line, line.Links.FirstOrDefault(l => l.Text.Contains(text)).Href);
        return (null, null);
    }

    /// <summary>The window as text: a header with its class, position, size and scale, then one line a text.</summary>
    public string Render()
    {
        Layout();
        var c = CultureInfo.InvariantCulture;
        var header = string.Format(c, "== {0} pos {1:0.##},{2:0.##} size {3:0.##},{4:0.##} scale {5:0.##}",
            GetType().Name, WindowPos.X, WindowPos.Y, WindowSize.X, WindowSize.Y, GetUiScale());
        return string.Join("\n", TextRenderer.Render(_root!).Select(l => l.Text).Prepend(header));
    }
}
