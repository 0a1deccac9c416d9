/*
 * The key hints under the chat input while a picker is open: the arrow keys navigate, Tab selects and
 * Esc closes. Each hint is its key badges followed by a label from the lang file.
 */
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Layout;
using Vintagestory.API.Config;

namespace ChatUI.Widgets.Shared;

internal class NavHints : StatelessWidget
{
    public NavHints() : base(null) { }

    private static Widget BuildHint(string[] keys, string langKey, ColorScheme cs) =>
        new Row(spacing: 4, mainAxisSize: MainAxisSize.Min, children:
        [
            .. keys.Select(k => new KbdBadge(k)),
            new Text(Lang.Get(langKey), new TextStyle { FontSize = 10, Color = cs.OnSurfaceVariant })
        ]);

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;
        return new Padding(
            EdgeInsets.Only(top: 6),
            new Row(spacing: 12, children:
            [
                BuildHint(["↑", "↓"], "chatui:hint-navigate", cs),
                BuildHint(["Tab"], "chatui:hint-select", cs),
                BuildHint(["Esc"], "chatui:hint-close", cs)
            ]));
    }
}
