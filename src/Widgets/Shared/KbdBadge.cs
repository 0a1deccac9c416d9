/*
 * A small bordered key label, such as "Tab" or "Esc", shown in the selected picker row and in the key
 * hints under the chat input.
 */
using Gui.Rendering;
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using OpenTK.Mathematics;

namespace ChatUI.Widgets.Shared;

internal class KbdBadge : StatelessWidget
{
    public KbdBadge(string label) : base(null)
    {
        Label = label;
    }

    public string Label { get; }

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;
        return new Container(
            style: new BoxStyle
            {
                Color = cs.Background.WithAlpha(0.6f),
                BorderColor = cs.Border,
                BorderThickness = 1,
                CornerRadius = new Vector4(3)
            },
            child: new Padding(
                EdgeInsets.Symmetric(1, 5),
                new Text(Label, new TextStyle { FontSize = 10, FontFamily = "JetBrains Mono", Color = cs.OnSurfaceVariant })));
    }
}
