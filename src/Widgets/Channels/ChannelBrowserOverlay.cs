/*
 * The channel browser: a panel over the chat window listing every channel the player can use, with the
 * active one tinted and ticked. Tapping a row passes its channel id to OnSelect, and the close control in
 * the header calls OnClose.
 */
using ChatUI.Core;
using Gui.Rendering;
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using OpenTK.Mathematics;
using Vintagestory.API.Config;

namespace ChatUI.Widgets.Channels;

internal class ChannelBrowserOverlay : StatelessWidget
{
    /// <summary>
    /// The active channel is passed in rather than read from the controller, and nothing here
    /// listens to the controller. The panel shows the channels and the tick as they were when its
    /// parent last built it, and it changes only when the parent rebuilds it.
    /// </summary>
    public ChannelBrowserOverlay(ChatController controller, int activeChannel, Action<int> onSelect, Action onClose)
        : base(null)
    {
        Controller = controller;
        ActiveChannel = activeChannel;
        OnSelect = onSelect;
        OnClose = onClose;
    }

    public ChatController Controller { get; }
    public int ActiveChannel { get; }
    public Action<int> OnSelect { get; }
    public Action OnClose { get; }

    private Widget BuildRow(int channel, ColorScheme cs)
    {
        // The row is compared with the ActiveChannel value passed in, not with
        // Controller.ActiveChannel.
        var isActive = channel == ActiveChannel;
        // The name sits in an Expanded, so it fills the width the row leaves, which pushes the
        // tick to the right edge.
        var label = new List<Widget>
        {
            new Expanded(new Text("# " + Controller.GetGroupName(channel), new TextStyle
            {
                FontSize = 13,
                Color = isActive ? cs.Primary : cs.OnSurface
            }))
        };
        if (isActive)
            label.Add(new Text("✓", new TextStyle { FontSize = 13, Color = cs.Primary }));

        // The GestureDetector wraps the whole padded Container, so a tap anywhere on the row
        // selects it. OnSelect only receives the id, and the caller decides whether to switch the
        // channel or close the panel.
        return new GestureDetector(
            child: new Container(
                style: new BoxStyle
                {
                    Color = isActive ? cs.Primary.WithAlpha(0.2f) : Vector4.Zero,
                    CornerRadius = new Vector4(4)
                },
                child: new Padding(EdgeInsets.Symmetric(6, 10), new Row(children: label))),
            onTap: _ => OnSelect(channel));
    }

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;
        var header = new Row(children:
        [
            new Expanded(new Text(Lang.Get("chatui:channel-browser-title"), new TextStyle
            {
                FontSize = 12,
                Weight = FontWeight.Bold,
                Color = cs.Primary
            })),
            new GestureDetector(
                child: new Text("×", new TextStyle { FontSize = 14, Color = cs.OnSurfaceVariant }),
                onTap: _ => OnClose())
        ]);

        var rows = new List<Widget> { header, new SizedBox(height: 6) };
        // Rows follow GetAvailableChannels: the general group first, then the player's groups,
        // then channels that lines arrived on, with repeats dropped. A group the player belongs to
        // that also received lines is listed once, in its group position.
        rows.AddRange(Controller.GetAvailableChannels().Select(id => BuildRow(id, cs)));

        return new Container(
            style: new BoxStyle
            {
                Color = cs.Surface.WithAlpha(0.99f),
                BorderColor = cs.Border,
                BorderThickness = 1,
                CornerRadius = new Vector4(6)
            },
            child: new Padding(
                EdgeInsets.All(10),
                new Column(crossAxisAlignment: CrossAxisAlignment.Stretch, mainAxisSize: MainAxisSize.Min, children: rows)));
    }
}
