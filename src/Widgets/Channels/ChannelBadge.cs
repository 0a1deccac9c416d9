/*
 * The "# channel" pill beside the chat input, naming the active channel. Tapping it calls OnTap, which
 * the chat window uses to show or hide the channel browser.
 */
using Gui.Rendering;
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using OpenTK.Mathematics;

namespace ChatUI.Widgets.Channels;

internal class ChannelBadge : StatelessWidget
{
    public ChannelBadge(string name, Action onTap) : base(null)
    {
        Name = name;
        OnTap = onTap;
    }

    public string Name { get; }
    public Action OnTap { get; }

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;
        return new GestureDetector(
            child: new Container(
                style: new BoxStyle
                {
                    Color = cs.Primary.WithAlpha(0.15f),
                    BorderColor = cs.Primary.WithAlpha(0.4f),
                    BorderThickness = 1,
                    CornerRadius = new Vector4(10)
                },
                child: new Padding(
                    EdgeInsets.Symmetric(3, 8),
                    new Text("# " + Name, new TextStyle { FontSize = 12, Color = cs.Primary }))),
            onTap: _ => OnTap());
    }
}
