/*
 * Builds one row of the mention picker: the player's name as rich text, with the parts matched by
 * the query in the theme's secondary colour. The selected row also gets a "Tab" key badge. Its
 * background comes from selection first and hover second. Tapping the row calls the widget's
 * OnSelect callback, and pointer enter and exit flip the local hover flag.
 */
using System.Collections.Generic;
using Gui.Rendering;
using Gui.Rendering.Text;
using Gui.Widgets.Basic;
using Gui.Widgets.Events;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using Gui.Widgets.Spans;
using ChatUI.Core;
using ChatUI.Widgets.Shared;

namespace ChatUI.Widgets.Pickers;

// Standalone State for PlayerRow so that hover SetState only rebuilds this
// single row, not the whole PlayerPickerWidget subtree.
internal class PlayerRowState : State<PlayerRow>
{
    /// <summary>
    /// Changes only through pointer enter and exit. It has no effect while the row is selected,
    /// because the selected tint wins.
    /// </summary>
    private bool _hovered;

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;
        var normal = new SpanStyle { FontSize = 13f, Color = cs.OnSurface };
        var highlighted = new SpanStyle { FontSize = 13f, Color = cs.Secondary };
        // MentionParser splits the player's name against the current query, giving each span
        // either the normal or the highlighted style.
        var spans = MentionParser.BuildHighlightedSpans(Widget.Player, Widget.Query, normal, highlighted);
        var rowChildren = new List<Widget>
        {
            new Expanded(
                new RichText(new TextSpan(children: spans)),
                flex: 1
            )
        };
        // The badge sits after the Expanded name, so the name takes the remaining width and the
        // badge stays at the right edge.
        if (Widget.IsSelected)
            rowChildren.Add(new KbdBadge("Tab"));

        var rowContent = new Row(children: rowChildren);
        // Background priority: selected is secondary at 20% alpha, hovered is secondary at 7%,
        // otherwise transparent.
        return new GestureDetector(
            new Container(
                new BoxStyle
                {
                    Color = Widget.IsSelected
                        ? cs.Secondary.WithAlpha(0.20f)
                        : _hovered
                            ? cs.Secondary.WithAlpha(0.07f)
                            : OpenTK.Mathematics.Vector4.Zero,
                    CornerRadius = new OpenTK.Mathematics.Vector4(4f)
                },
                new Padding(EdgeInsets.Only(8f, 6f, 8f, 6f), rowContent)
            ),
            onTap:         _ => Widget.OnSelect(),
            onPointerEnter: _ => SetState(() => _hovered = true),
            onPointerExit:  _ => SetState(() => _hovered = false)
        );
    }
}
