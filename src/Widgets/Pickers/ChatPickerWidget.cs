/*
 * Draws the shared pop-up picker frame used by the chat box: a header with a title and a count, a
 * list capped in height that scrolls, and a thin accent bar at the bottom. Callers supply a row
 * count, the selected index and a builder that turns an index and a key into a row widget. The
 * state object keeps one GlobalKey per row and passes each key to the builder, so it can later
 * find the selected row's element. When the selected index changes between builds, a one-shot
 * ticker scrolls that row into view.
 */
using System;
using System.Collections.Generic;
using Gui.Rendering;
using Gui.Widgets.Animations;
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using Gui.Widgets.Scroll;
using ChatUI.Core;
using ChatUI.Widgets.Shared;
using Vintagestory.API.Config;

namespace ChatUI.Widgets.Pickers;

/// <summary>
/// Holds its inputs unchanged; the scrolling and per-row keys belong to ChatPickerState.
/// </summary>
public class ChatPickerWidget : StatefulWidget
{
    public ChatPickerWidget(int itemCount, int selectedIndex, string title, string countLabel,
        Func<int, GlobalKey, Widget> itemBuilder, Widget? emptyState = null, Key? key = null)
        : base(key)
    {
        ItemCount = itemCount;
        SelectedIndex = selectedIndex;
        Title = title;
        CountLabel = countLabel;
        ItemBuilder = itemBuilder;
        EmptyState = emptyState;
    }

    public int ItemCount { get; }
    public int SelectedIndex { get; }
    public string Title { get; }
    public string CountLabel { get; }
    public Func<int, GlobalKey, Widget> ItemBuilder { get; }
    public Widget? EmptyState { get; }

    public override State CreateState() => new ChatPickerState();
}

internal class ChatPickerState : State<ChatPickerWidget>
{
    /// <summary>
    /// The list grows with its rows up to this height, after which the scroll view scrolls.
    /// </summary>
    private const float MaxListHeight = 268f;

    /// <summary>
    /// Keys are indexed by row position and kept across builds, so the key at index i always names
    /// whatever row is built at i.
    /// </summary>
    private readonly List<GlobalKey> _rowKeys = new();
    private ScrollController _scrollController = null!;
    private Ticker? _scrollTicker;

    /// <summary>
    /// One controller per state, shared by the Scrollbar and the SingleChildScrollView so the thumb
    /// tracks the scroll position.
    /// </summary>
    public override void InitState()
    {
        base.InitState();
        _scrollController = new ScrollController();
    }

    public override void UpdateWidget(ChatPickerWidget old)
    {
        base.UpdateWidget(old);
        // Only a change of selected index triggers a scroll; a new item count or query with the
        // same index does not.
        if (old.SelectedIndex != Widget.SelectedIndex)
        {
            ScheduleScrollToSelected();
        }
    }

    /// <summary>
    /// Any pending scroll is stopped and replaced, so rapid selection changes leave at most one
    /// ticker alive.
    /// </summary>
    private void ScheduleScrollToSelected()
    {
        _scrollTicker?.Stop();
        _scrollTicker?.Dispose();
        // The scroll waits for the ticker's first callback rather than running now, so it acts on
        // the rows as rebuilt. The callback stops and disposes its own ticker, so it fires once.
        _scrollTicker = Element!.Owner.GetTickerProvider().CreateTicker(_ =>
        {
            _scrollTicker?.Stop();
            _scrollTicker?.Dispose();
            _scrollTicker = null;
            // An index of -1, or one past the rows that exist, makes no scroll; a key whose
            // element is not mounted is skipped as well.
            if (Widget.SelectedIndex >= 0 && Widget.SelectedIndex < _rowKeys.Count)
            {
                var key = _rowKeys[Widget.SelectedIndex];
                if (key.CurrentElement != null)
                {
                    Scrollable.EnsureVisible(key.CurrentElement, TimeSpan.FromMilliseconds(120), Curves.EaseOut);
                }
            }
        });
        _scrollTicker.Start();
    }

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;

        // Keys are grown or trimmed to match ItemCount: going from 5 items to 3 removes the keys
        // at indices 3 and 4, and going back to 5 creates fresh keys.
        while (_rowKeys.Count < Widget.ItemCount)
            _rowKeys.Add(new GlobalKey());
        if (_rowKeys.Count > Widget.ItemCount)
            _rowKeys.RemoveRange(Widget.ItemCount, _rowKeys.Count - Widget.ItemCount);

        var items = new List<Widget>();
        for (int i = 0; i < Widget.ItemCount; i++)
            items.Add(Widget.ItemBuilder(i, _rowKeys[i]));

        // The empty state appears only when there are no rows and one was supplied; otherwise the
        // list is simply empty.
        if (Widget.ItemCount == 0 && Widget.EmptyState != null)
            items.Add(Widget.EmptyState);

        var containerStyle = new BoxStyle
        {
            Color = cs.Surface.WithAlpha(0.99f),
            BorderColor = cs.Border,
            BorderThickness = 1,
            CornerRadius = new OpenTK.Mathematics.Vector4(6f),
        };

        return new Container(
            style: containerStyle,
            child: new Column(
                spacing: 0,
                mainAxisAlignment: MainAxisAlignment.Start,
                crossAxisAlignment: CrossAxisAlignment.Stretch,
                children:
                [
                    // Header
                    new Padding(
                        padding: EdgeInsets.Only(12, 8, 12, 7),
                        child: new Row(
                            spacing: 0,
                            crossAxisAlignment: CrossAxisAlignment.Center,
                            children:
                            [
                                new Text(Widget.Title, new TextStyle
                                {
                                    FontSize = 12,
                                    Weight = FontWeight.Bold,
                                    Color = cs.Primary,
                                }),
                                new SizedBox(width: 6),
                                new Text(Widget.CountLabel, new TextStyle
                                {
                                    FontSize = 12,
                                    Color = cs.OnSurfaceVariant,
                                }),
                            ]
                        )
                    ),
                    // List
                    new ConstrainedBox(
                        constraints: new LayoutConstraints(0, float.MaxValue, 0, MaxListHeight),
                        child: new Scrollbar(
                            _scrollController,
                            child: new SingleChildScrollView(
                                child: new Padding(
                                    padding: EdgeInsets.Only(6, 4, 6, 4),
                                    child: new Column(
                                        spacing: 0,
                                        mainAxisAlignment: MainAxisAlignment.Start,
                                        crossAxisAlignment: CrossAxisAlignment.Stretch,
                                        mainAxisSize: MainAxisSize.Max,
                                        children: items
                                    )
                                ),
                                _scrollController
                            )
                        )
                    ),
                    // Accent bar
                    new Container(
                        style: new BoxStyle
                        {
                            Height = 2, Color = cs.Primary.WithAlpha(0.6f),
                        }
                    ),
                ]
            )
        );
    }

    /// <summary>
    /// Disposes the pending ticker, if any, and the scroll controller before the base state.
    /// </summary>
    public override void Dispose()
    {
        _scrollTicker?.Dispose();
        _scrollController?.Dispose();
        base.Dispose();
    }
}
