/*
 * Fills the shared picker with matching chat commands, one row per entry, with a title and an
 * empty-state message chosen by server or client mode. Each row shows the command name with the
 * typed query highlighted, an optional syntax line next to the name and an optional description
 * below it. The selected row gets a stronger background and a Tab key badge, while other rows tint
 * lightly while the pointer is over them. Tapping a row passes its CommandEntry back to the caller
 * through OnSelect.
 */
using System.Collections.Generic;
using ChatUI.Core;
using Gui.Rendering;
using Gui.Rendering.Text;
using Gui.Widgets.Basic;
using Gui.Widgets.Events;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using Gui.Widgets.Spans;
using ChatUI.Widgets.Shared;
using OpenTK.Mathematics;
using Vintagestory.API.Config;

namespace ChatUI.Widgets.Pickers;

public class CommandPickerWidget : StatelessWidget
{
    public CommandPickerWidget(List<CommandEntry> commands, int selectedIndex, CommandPickerMode mode, string? query, System.Action<CommandEntry> onSelect)
        : base(null)
    {
        Commands = commands;
        SelectedIndex = selectedIndex;
        Mode = mode;
        Query = query;
        OnSelect = onSelect;
    }

    public List<CommandEntry> Commands { get; }
    public int SelectedIndex { get; }
    public CommandPickerMode Mode { get; }
    public string? Query { get; }
    public System.Action<CommandEntry> OnSelect { get; }

    public override Widget Build(BuildContext context)
    {
        string title = Mode == CommandPickerMode.Server
            ? Lang.Get("chatui:command-picker-server")
            : Lang.Get("chatui:command-picker-client");
        // An empty list gets an empty count label, so the header shows only the title.
        string countLabel = Commands.Count > 0
            ? Lang.Get("chatui:command-picker-count-available", Commands.Count)
            : "";

        return new ChatPickerWidget(
            itemCount: Commands.Count,
            selectedIndex: SelectedIndex,
            title: title,
            countLabel: countLabel,
            itemBuilder: (i, key) =>
            {
                var cmd = Commands[i];
                return new CommandRow(cmd, i == SelectedIndex, Mode, Query, () => OnSelect(cmd), key);
            },
            emptyState: new CommandPickerEmptyState(Mode, Query)
        );
    }
}

internal class CommandPickerEmptyState : StatelessWidget
{
    private CommandPickerMode Mode { get; }
    private string? Query { get; }

    public CommandPickerEmptyState(CommandPickerMode mode, string? query) : base(null)
    {
        Mode = mode;
        Query = query;
    }

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;
        // The prefix shown in the message matches the mode: "/" for server commands and "." for
        // client commands.
        string prefix = Mode == CommandPickerMode.Server ? "/" : ".";

        return new Padding(
            padding: EdgeInsets.Only(16, 20, 16, 22),
            child: new Row(
                spacing: 0,
                mainAxisAlignment: MainAxisAlignment.Start,
                crossAxisAlignment: CrossAxisAlignment.Start,
                children:
                [
                    new Column(
                        spacing: 0,
                        mainAxisAlignment: MainAxisAlignment.Start,
                        crossAxisAlignment: CrossAxisAlignment.Start,
                        children:
                        [
                            new Text(Lang.Get("chatui:command-picker-not-found"), new TextStyle
                            {
                                FontSize = 12,
                                Weight = FontWeight.Bold,
                                Color = cs.Primary,
                            }),
                            new SizedBox(height: 3),
                            new Text(Lang.Get("chatui:command-picker-no-commands", prefix, Query ?? ""), new TextStyle
                            {
                                FontSize = 11,
                                Color = cs.OnSurfaceVariant,
                            }),
                        ]
                    ),
                ]
            )
        );
    }
}

internal class CommandRow : StatefulWidget
{
    /// <summary>
    /// The key comes from ChatPickerWidget's per-index keys, which lets the picker find this row's
    /// element when it has to scroll the row into view.
    /// </summary>
    public CommandRow(CommandEntry command, bool isSelected, CommandPickerMode mode, string? query, System.Action onSelect, Key? key = null) : base(key)
    {
        Command = command;
        IsSelected = isSelected;
        Mode = mode;
        Query = query;
        OnSelect = onSelect;
    }

    public CommandEntry Command { get; }
    public bool IsSelected { get; }
    public CommandPickerMode Mode { get; }
    public string? Query { get; }
    public System.Action OnSelect { get; }

    public override State CreateState() => new CommandRowState();
}

internal class CommandRowState : State<CommandRow>
{
    /// <summary>
    /// Set when the pointer enters the row and cleared when it leaves; each change calls SetState
    /// so the background redraws.
    /// </summary>
    private bool _hovered;

    /// <summary>
    /// Returns the lines of the row's text column: a row holding the name and, when present, the
    /// syntax, followed by the description when present. An empty or null syntax or description
    /// adds nothing, so a bare command takes up a single line.
    /// </summary>
    private List<Widget> BuildNameColumn(List<TextSpan> nameSpans, ColorScheme cs)
    {
        var nameChildren = new List<Widget>
        {
            new RichText(new TextSpan(children: nameSpans)),
        };

        if (!string.IsNullOrEmpty(Widget.Command.Syntax))
        {
            nameChildren.Add(new Padding(
                padding: EdgeInsets.Only(6, 0, 0, 0),
                child: new VtmlText(Widget.Command.Syntax, new TextStyle
                {
                    FontSize = 13,
                    Color = cs.OnSurfaceVariant,
                })
            ));
        }

        var contentChildren = new List<Widget>
        {
            new Row(
                spacing: 0,
                mainAxisAlignment: MainAxisAlignment.Start,
                crossAxisAlignment: CrossAxisAlignment.Start,
                children: nameChildren
            ),
        };

        if (!string.IsNullOrEmpty(Widget.Command.Description))
        {
            contentChildren.Add(new Text(Widget.Command.Description, new TextStyle
            {
                FontSize = 12,
                Color = cs.OnSurfaceVariant,
            }));
        }

        return contentChildren;
    }

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;

        var normalSpan = new SpanStyle { FontSize = 14, Color = cs.OnSurface };
        var accentSpan = new SpanStyle { FontSize = 14, Color = cs.Primary };
        // Builds the name spans against the current query: the matched part takes the accent style
        // and the rest of the name the normal one.
        var nameSpans = MentionParser.BuildHighlightedSpans(Widget.Command.Name, Widget.Query, normalSpan, accentSpan);

        var trailing = new List<Widget>
        {
            new Expanded(
                new Column(
                    spacing: 0,
                    mainAxisAlignment: MainAxisAlignment.Start,
                    crossAxisAlignment: CrossAxisAlignment.Start,
                    mainAxisSize: MainAxisSize.Min,
                    children: BuildNameColumn(nameSpans, cs)
                )
            ),
        };

        // Only the selected row shows the Tab badge.
        if (Widget.IsSelected)
        {
            trailing.Add(new KbdBadge("Tab"));
        }

        var rowContent = new Padding(
            padding: EdgeInsets.Only(8, 6, 8, 6),
            child: new Row(
                spacing: 0,
                mainAxisAlignment: MainAxisAlignment.Start,
                crossAxisAlignment: CrossAxisAlignment.Start,
                mainAxisSize: MainAxisSize.Max,
                children: trailing
            )
        );

        var container = new Container(
            style: new BoxStyle
            {
                Color = Widget.IsSelected
                    ? cs.Primary.WithAlpha(0.2f)
                    : _hovered ? cs.Primary.WithAlpha(0.07f) : Vector4.Zero,
                CornerRadius = new Vector4(4f),
            },
            child: rowContent
        );

        return new GestureDetector(
            child: container,
            onTap: _ => Widget.OnSelect(),
            onPointerEnter: _ => SetState(() => _hovered = true),
            onPointerExit: _ => SetState(() => _hovered = false)
        );
    }
}
