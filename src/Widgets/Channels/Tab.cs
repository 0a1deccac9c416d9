/*
 * A channel tab: a rounded, padded text label that calls OnSelect when tapped and tints on hover.
 * The label is followed by the unread count when there is one, and, while the pointer is over the
 * tab, by a close control that calls OnClose. The widget carries the tab's data and callbacks, while
 * its state keeps only the hover flag and rebuilds through SetState on pointer enter and leave. An
 * active tab gets a stronger primary fill and a one-unit border. Inactive tabs are transparent unless
 * hovered.
 */
using Gui.Rendering;
using Gui.Rendering.Text;
using Gui.Widgets.Basic;
using Gui.Widgets.Events;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using OpenTK.Mathematics;

namespace ChatUI.Widgets.Channels;

internal class Tab : StatefulWidget
{
    public Tab(string name, bool isActive, int unreadCount, Action onSelect, Action onClose)
        : base(null)
    {
        Name = name;
        IsActive = isActive;
        UnreadCount = unreadCount;
        OnSelect = onSelect;
        OnClose = onClose;
    }

    public string Name { get; }
    public bool IsActive { get; }
    public int UnreadCount { get; }
    public Action OnSelect { get; }
    public Action OnClose { get; }

    public override State CreateState() => new TabState();
}

internal class TabState : State<Tab>
{
    /// <summary>
    /// Only affects inactive tabs, because both the label color and the box style check IsActive
    /// first.
    /// </summary>
    private bool _hovered;

    /// <summary>
    /// Label color is chosen in the order active, then hovered, then inactive, so an active tab
    /// keeps the primary color even under the pointer.
    /// </summary>
    private List<Widget> BuildRowChildren(Vector4 activeColor, Vector4 hoverColor, Vector4 inactiveColor)
    {
        // The constraint box bounds the label's size, so short and long channel names both keep
        // the tab within a fixed width range.
        List<Widget> children =
        [
            new ConstrainedBox(
                new LayoutConstraints(40, 120, 0, float.MaxValue),
                new Text(Widget.Name, new TextStyle { FontSize = 12, Color = Widget.IsActive ? activeColor : _hovered ? hoverColor : inactiveColor }))
        ];

        // Lines that arrived while another channel was active are counted in a small pill.
        if (Widget.UnreadCount > 0)
            children.Add(new Container(
                style: new BoxStyle { Color = activeColor.WithAlpha(0.25f), CornerRadius = new Vector4(6) },
                child: new Padding(
                    EdgeInsets.Symmetric(0, 4),
                    new Text(Widget.UnreadCount.ToString(), new TextStyle { FontSize = 10, Color = activeColor }))));

        // The close control appears only under the pointer, so a row of tabs stays uncluttered.
        if (_hovered)
            children.Add(new GestureDetector(
                child: new Padding(EdgeInsets.Only(left: 4), new Text("×", new TextStyle { FontSize = 12, Color = hoverColor })),
                onTap: _ => Widget.OnClose()));

        return children;
    }

    public override Widget Build(BuildContext context)
    {
        var colors = Theme.Of(context).ColorScheme;
        // Both styles share the 4-unit corner radius, so switching between active and inactive
        // changes only the fill and the border.
        return new GestureDetector(
            child: new Container(
                style: Widget.IsActive
                    ? new BoxStyle
                    {
                        Color = colors.Primary.WithAlpha(0.22f),
                        BorderColor = colors.Border,
                        BorderThickness = 1,
                        CornerRadius = new Vector4(4)
                    }
                    : new BoxStyle
                    {
                        Color = _hovered ? colors.Primary.WithAlpha(0.08f) : Vector4.Zero,
                        CornerRadius = new Vector4(4)
                    },
                child: new Padding(
                    EdgeInsets.Symmetric(4, 8),
                    new Row(children: BuildRowChildren(colors.Primary, colors.OnSurface.WithAlpha(0.85f), colors.OnSurfaceVariant)))),
            onTap: _ => Widget.OnSelect(),
            onMouseEnter: _ => SetState(() => _hovered = true),
            onMouseLeave: _ => SetState(() => _hovered = false));
    }
}
