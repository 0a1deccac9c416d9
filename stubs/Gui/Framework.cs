// Stand-in for the widget library (Gui.Widgets.Framework): widgets as plain holders of their arguments, and
// under them a small element tree that mounts, rebuilds and reconciles them as Flutter does, by position.
using Gui.Widgets.Animations;
using OpenTK.Mathematics;

namespace Gui.Widgets.Framework;

public abstract class Key { }

public sealed class ValueKey<T>(T value) : Key
{
    public T Value { get; } = value;
    public override bool Equals(object? obj) => obj is ValueKey<T> other && Equals(Value, other.Value);
    public override int GetHashCode() => Value?.GetHashCode() ?? 0;
}

/// <summary>
/// CurrentElement is set only on mount and cleared on unmount. Unlike a Flutter GlobalKey, this one
/// never lets its element move to another parent with its state, since Rebuild does not look
/// elements up by key.
/// </summary>
public sealed class GlobalKey : Key
{
    public Element? CurrentElement { get; internal set; }
}

public abstract class Widget(Key? key = null)
{
    public Key? Key { get; } = key;

    /// <summary>The widgets this one puts under it: its build result, or the child it holds.</summary>
    protected internal virtual IEnumerable<Widget?> BuildChildren(Element element) => [];

    /// <summary>What the element listens to while this widget sits on it, and what a change does.</summary>
    protected internal virtual ChangeNotifier? Listenable => null;
    protected internal virtual void OnListenableChanged(Element element) { }
}

/// <summary>A widget that holds one child.</summary>
public abstract class SingleChildWidget(Widget? child, Key? key = null) : Widget(key)
{
    public Widget? Child { get; } = child;
    protected internal override IEnumerable<Widget?> BuildChildren(Element element) => [Child];
}

/// <summary>A widget that holds several children.</summary>
public abstract class MultiChildWidget(IReadOnlyList<Widget>? children, Key? key = null) : Widget(key)
{
    public IReadOnlyList<Widget> Children { get; } = children ?? [];
    protected internal override IEnumerable<Widget?> BuildChildren(Element element) => Children;
}

public abstract class StatelessWidget(Key? key = null) : Widget(key)
{
    public abstract Widget Build(BuildContext context);
    protected internal override IEnumerable<Widget?> BuildChildren(Element element) => [Build(element)];
}

public abstract class StatefulWidget(Key? key = null) : Widget(key)
{
    public abstract State CreateState();
    protected internal override IEnumerable<Widget?> BuildChildren(Element element) => [element.State!.Build(element)];
}

public abstract class State
{
    internal Widget CurrentWidget = null!;
    public Element Element { get; internal set; } = null!;

    public virtual void InitState() { }
    public virtual void Dispose() { }
    public abstract Widget Build(BuildContext context);
    internal abstract void DidUpdateWidget(Widget old);

    /// <summary>Runs fn, then has this state's subtree rebuilt.</summary>
    protected void SetState(Action fn)
    {
        fn();
        Element.MarkDirty();
    }
}

public abstract class State<T> : State where T : StatefulWidget
{
    public T Widget => (T)CurrentWidget;
    public virtual void UpdateWidget(T old) { }
    internal override void DidUpdateWidget(Widget old) => UpdateWidget((T)old);
}

public abstract class BuildContext { }

public sealed class Element : BuildContext
{
    private List<Element> _children = [];
    private ChangeNotifier? _listening;
    internal bool Mounted, Dirty;

    internal Element(Widget widget, Element? parent, BuildOwner owner)
    {
        Widget = widget;
        Parent = parent;
        Owner = owner;
    }

    public Widget Widget { get; private set; }
    public Element? Parent { get; }
    public BuildOwner Owner { get; }
    public State? State { get; private set; }
    public IReadOnlyList<Element> Children => _children;

    internal void Mount()
    {
        if (Widget.Key is GlobalKey globalKey) globalKey.CurrentElement = this;
        if (Widget is StatefulWidget stateful)
        {
            State = stateful.CreateState();
            State.CurrentWidget = Widget;
            State.Element = this;
            State.InitState();
        }
        Listen(Widget.Listenable);
        Mounted = true;
        Rebuild();
    }

    /// <summary>Takes a new widget of the same type and key, tells the state, then rebuilds.</summary>
    internal void Update(Widget widget)
    {
        var old = Widget;
        Widget = widget;
        Listen(widget.Listenable);
        if (State != null)
        {
            State.CurrentWidget = widget;
            State.DidUpdateWidget(old);
        }
        Rebuild();
    }

    internal void Rebuild()
    {
        if (!Mounted) return;
        Dirty = false;
        var widgets = Widget.BuildChildren(this).OfType<Widget>().ToList();
        var kept = new List<Element>();
        for (var i = 0; i < widgets.Count; i++)
        {
            var old = i < _children.Count ? _children[i] : null;
            // Old and new children are paired by index only, so a keyed child that changes
            // position is unmounted and mounted afresh, losing its state. Flutter instead matches
            // keyed children by key across the whole list.
            if (old != null && old.Widget.GetType() == widgets[i].GetType() && Equals(old.Widget.Key, widgets[i].Key))
            {
                kept.Add(old);
                old.Update(widgets[i]);
                continue;
            }
            old?.Unmount();
            var element = new Element(widgets[i], this, Owner);
            kept.Add(element);
            element.Mount();
        }
        foreach (var extra in _children.Skip(widgets.Count)) extra.Unmount();
        _children = kept;
    }

    internal void Unmount()
    {
        foreach (var child in _children) child.Unmount();
        Mounted = false;
        Listen(null);
        State?.Dispose();
        if (Widget.Key is GlobalKey globalKey && globalKey.CurrentElement == this) globalKey.CurrentElement = null;
    }

    internal void MarkDirty()
    {
        if (!Mounted || Dirty) return;
        Dirty = true;
        Owner.DirtyElements.Add(this);
    }

    internal int Depth => Parent == null ? 0 : Parent.Depth + 1;

    private void Listen(ChangeNotifier? listenable)
    {
        if (ReferenceEquals(listenable, _listening)) return;
        _listening?.RemoveListener(OnListenableChanged);
        _listening = listenable;
        _listening?.AddListener(OnListenableChanged);
    }

    private void OnListenableChanged() => Widget.OnListenableChanged(this);

    /// <summary>This element and every element under it, in tree order.</summary>
    public IEnumerable<Element> DescendantsAndSelf() => _children.SelectMany(c => c.DescendantsAndSelf()).Prepend(this);
}

/// <summary>Mounts a root widget and rebuilds the elements marked dirty; owns the tickers of its tree.</summary>
public sealed class BuildOwner
{
    private readonly TickerProvider _tickerProvider = new();
    internal readonly List<Element> DirtyElements = [];

    public TickerProvider GetTickerProvider() => _tickerProvider;

    public Element MountRoot(Widget widget)
    {
        var root = new Element(widget, null, this);
        root.Mount();
        return root;
    }

    /// <summary>Rebuilds dirty elements, parents before children, until none is left.</summary>
    public void FlushBuild()
    {
        while (DirtyElements.Count > 0)
        {
            var element = DirtyElements.MinBy(e => e.Depth)!;
            DirtyElements.Remove(element);
            if (element.Dirty) element.Rebuild();
        }
    }
}

public class ChangeNotifier
{
    private readonly List<Action> _listeners = [];

    public void AddListener(Action listener) => _listeners.Add(listener);
    public void RemoveListener(Action listener) => _listeners.Remove(listener);

    public void NotifyListeners()
    {
        foreach (var listener in _listeners.ToList()) listener();
    }

    /// <summary>
    /// Only the listeners are dropped, so the notifier stays usable after disposal. Flutter's
    /// ChangeNotifier asserts against any use after dispose in debug builds.
    /// </summary>
    public virtual void Dispose() => _listeners.Clear();
}

/// <summary>Builds its child again each time the listenable notifies.</summary>
public class ListenableBuilder(ChangeNotifier listenable, Func<BuildContext, Widget> builder, Key? key = null) : Widget(key)
{
    public Func<BuildContext, Widget> Builder { get; } = builder;
    protected internal override ChangeNotifier? Listenable { get; } = listenable;
    protected internal override IEnumerable<Widget?> BuildChildren(Element element) => [Builder(element)];
    protected internal override void OnListenableChanged(Element element) => element.MarkDirty();
}

public class ColorScheme
{
    public Vector4 Primary { get; init; } = new(0.85f, 0.65f, 0.35f, 1f);
    public Vector4 Secondary { get; init; } = new(0.45f, 0.7f, 0.85f, 1f);
    public Vector4 Surface { get; init; } = new(0.12f, 0.11f, 0.1f, 1f);
    public Vector4 Background { get; init; } = new(0.08f, 0.07f, 0.07f, 1f);
    public Vector4 OnSurface { get; init; } = new(0.92f, 0.9f, 0.86f, 1f);
    public Vector4 OnSurfaceVariant { get; init; } = new(0.65f, 0.62f, 0.58f, 1f);
    public Vector4 Border { get; init; } = new(0.35f, 0.3f, 0.25f, 1f);
}

public record TextFieldStyle
{
    public float Height { get; init; } = 28f;
}

public class Theme
{
    private static readonly Theme Default = new();

    public ColorScheme ColorScheme { get; } = new();
    public TextFieldStyle TextFieldStyle { get; } = new();

    /// <summary>
    /// The context is ignored and every caller gets the one shared default theme. Flutter's
    /// Theme.of looks up the nearest Theme above the context.
    /// </summary>
    public static Theme Of(BuildContext context) => Default;
}
