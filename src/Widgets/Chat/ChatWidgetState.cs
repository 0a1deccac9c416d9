/*
 * Holds the state of the chat dialog and builds it: the tab bar, a message list for the active
 * channel, an input row, an optional picker panel and an optional channel browser overlay. Text
 * field callbacks (OnInputChanged, OnInputKeyDown, SendMessage) drive the pickers. Text starting
 * with '/' or '.' opens the command picker, and an @ token at the caret opens the mention picker.
 * Both pickers share one animation controller, and every path that shows one hides the other. Text
 * set by code goes through SetInputTextSilently, so the controller's post-key hook is skipped for
 * it. InitState subscribes to the controller's dialog-open event, UpdateWidget moves that
 * subscription and Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChatUI.Core;
using ChatUI.Widgets.Channels;
using ChatUI.Widgets.Pickers;
using ChatUI.Widgets.Shared;
using Gui.Core.Layout;
using Gui.Rendering;
using Gui.Widgets.Animations;
using Gui.Widgets.Basic;
using Gui.Widgets.Events;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using Gui.Widgets.Scroll;
using OpenTK.Mathematics;
using GlKeys = Vintagestory.API.Client.GlKeys;

namespace ChatUI.Widgets.Chat
{
    /// <summary>
    /// Holds all mutable state for ChatWidget: message input, command picker,
    /// mention picker, channel browser, dialog animations, and scroll controllers
    /// per channel group.
    /// </summary>
    internal class ChatWidgetState : State<ChatWidget>
    {
        // Input state
        private readonly TextEditingController _inputController = new("");
        /// <summary>
        /// The focus is requested again on open, after every edit made by code and after sending,
        /// so the player can keep typing without clicking the field.
        /// </summary>
        private readonly FocusNode _inputFocusNode = new();
        /// <summary>
        /// The CompositedTransformTarget around the input row and the CompositedTransformFollower
        /// holding the picker panel in Build both use this link.
        /// </summary>
        private readonly LayerLink _pickerLink = new();
        /// <summary>
        /// Guards against re-entry. It is true while a controller key hook runs, so a text change
        /// made inside a hook does not fire FireChatKeyDownPost again from OnInputChanged.
        /// </summary>
        private bool _firingKeyEvent;
        /// <summary>
        /// A one-shot ticker created in InitState that stops itself on its first tick.
        /// </summary>
        private Ticker? _focusTicker;

        // Per-group scroll controllers persisted across rebuilds
        private readonly Dictionary<int, ScrollController> _scrollControllers = [];

        // Mention picker
        private bool _mentionPickerActive;
        /// <summary>
        /// Both selected indexes return to 0 each time their picker is shown or updated, which
        /// happens on every input change that keeps it open.
        /// </summary>
        private int _mentionSelectedIndex;
        private string _mentionQuery = "";

        // Command picker
        private CommandPickerMode? _pickerMode;
        /// <summary>
        /// When this is non-null, the command picker lists the subcommands of this entry instead of
        /// the top-level commands for _pickerMode.
        /// </summary>
        private CommandEntry? _pickerParent;
        private int _pickerSelectedIndex;
        private string _pickerQuery = "";

        // Picker animation
        private AnimationController? _pickerAnim;
        /// <summary>
        /// This is an eased view of _pickerAnim. Its Value sets the picker panel's opacity in
        /// Build.
        /// </summary>
        private CurvedAnimation? _pickerCurved;

        // Channel browser
        private bool _showChannelBrowser;

        // Key event dispatch
        private bool _suppressKeyEvent;

        // Dialog animation state
        private float _dialogOpacity;
        /// <summary>
        /// Build passes these values to AnimatedOpacity and AnimatedSlide, which tween any change
        /// over 300 ms.
        /// </summary>
        private Vector2 _dialogSlideOffset;

        /// <summary>
        /// This is read from the controller on every access, so builds and scroll lookups follow
        /// SetActiveChannel at once.
        /// </summary>
        private int ActiveChannel => Widget.Controller.ActiveChannel;
        /// <summary>
        /// Build uses this both to add the picker overlay and to show NavHints under the input.
        /// </summary>
        private bool IsAnyPickerActive => _pickerMode.HasValue || _mentionPickerActive;

        /// <summary>
        /// The order matters. The pending prefix is read and then cleared before the first build.
        /// HandleDialogOpened runs last, after _pickerAnim exists, so a command prefix can animate
        /// the picker in.
        /// </summary>
        public override void InitState()
        {
            base.InitState();
            Widget.Controller.OnDialogOpened += HandleDialogOpened;

            // Capture pending prefix before clearing.
            var prefixOnOpen = Widget.Controller.PendingPrefix;

            // Drain any pending prefix immediately before first build.
            Widget.Controller.ClearPendingPrefix();

            // Initialise dialog animation — hidden until tick fires.
            _dialogOpacity = 0f;
            // Opacity 0 with a Y offset of 20 is the hidden start. The first tick below sets 1 and
            // zero, so the dialog fades and slides into place.
            _dialogSlideOffset = new Vector2(0f, 20f);

            _pickerAnim = new AnimationController(TimeSpan.FromMilliseconds(180),
                Element.Owner.GetTickerProvider());
            _pickerCurved = new CurvedAnimation(_pickerAnim, Curves.EaseOut);
            // Every animation step triggers a rebuild so that Build reads the new _pickerCurved
            // value. Without this, the opacity would change only on unrelated rebuilds.
            _pickerAnim.OnValueChanged += _ => SetState(() => { });

            // This runs on a tick instead of inline, so focus and the show animation start once
            // frames are ticking.
            _focusTicker = Element.Owner.GetTickerProvider().CreateTicker(_ =>
            {
                _inputFocusNode.RequestFocus();
                SetState(() =>
                {
                    _dialogOpacity = 1f;
                    _dialogSlideOffset = Vector2.Zero;
                });
                // Stopping here makes the reveal and the focus request happen only once per state.
                _focusTicker?.Stop();
            });
            _focusTicker.Start();

            // Apply the captured prefix so the input starts with it.
            if (!string.IsNullOrEmpty(prefixOnOpen))
            {
                // HandleDialogOpened also clears the input and resets the scroll before it writes
                // the prefix.
                HandleDialogOpened(prefixOnOpen);
            }
        }

        /// <summary>
        /// When a rebuild supplies a different controller, the subscription moves to it. Events
        /// from the old controller then stop reaching this state.
        /// </summary>
        public override void UpdateWidget(ChatWidget old)
        {
            base.UpdateWidget(old);
            if (ReferenceEquals(old.Controller, Widget.Controller)) return;
            old.Controller.OnDialogOpened -= HandleDialogOpened;
            Widget.Controller.OnDialogOpened += HandleDialogOpened;
        }

        /// <summary>
        /// Resets the input and the active channel's scroll, then seeds the input with the prefix.
        /// A '/' or '.' prefix opens the command picker. For example, "/" gives Server mode with an
        /// empty query. Any other prefix just triggers a rebuild.
        /// </summary>
        private void HandleDialogOpened(string prefix)
        {
            _inputController.Clear();
            _inputFocusNode.RequestFocus();
            // Offset 0 is the newest end, because the message ListView is built with reverse:
            // true.
            GetScrollController(ActiveChannel).JumpTo(0f);

            if (string.IsNullOrEmpty(prefix))
            {
                SetState(() => { });
                return;
            }

            // Set silently so that the post-key hook does not run for text the player did not
            // type.
            SetInputTextSilently(prefix);
            // The caret goes after the prefix. For "/tp" it lands at offset 3.
            _inputController.Selection = TextSelection.Collapsed(prefix.Length);

            // Command prefixes: open the picker so the user sees available commands.
            if (prefix[0] is '.' or '/')
            {
                HandleCommandPickerInput(prefix);
                return;
            }

            SetState(() => { });
        }

        /// <summary>
        /// Creates one scroll controller per channel on first use and keeps it for the state's
        /// lifetime, so each channel keeps its scroll position across tab switches. Dispose
        /// disposes them all.
        /// </summary>
        private ScrollController GetScrollController(int groupId)
        {
            if (_scrollControllers.TryGetValue(groupId, out var existing)) return existing;
            var sc = new ScrollController();
            _scrollControllers[groupId] = sc;
            return sc;
        }

        /// <summary>
        /// The flag is raised only around the assignment. Any OnInputChanged call made during it
        /// skips the post-key hook but still updates the pickers from the new text.
        /// </summary>
        private void SetInputTextSilently(string text)
        {
            _suppressKeyEvent = true;
            _inputController.Text = text;
            _suppressKeyEvent = false;
        }

        private void PlaceCursorAtEndAndFocus()
        {
            _inputController.Selection = TextSelection.Collapsed(_inputController.Text.Length);
            _inputFocusNode.RequestFocus();
        }

        private void InsertReply(string senderName)
        {
            var current = _inputController.Text;
            var mention = $"@{senderName} ";
            if (string.IsNullOrEmpty(current))
                SetInputTextSilently(mention);
            else
            {
                // Indexing [^1] is in range here because the empty case was handled above.
                if (current[^1] != ' ') mention = " " + mention;
                SetInputTextSilently(current + mention);
            }
            PlaceCursorAtEndAndFocus();
        }

        /// <summary>
        /// Runs on every text change. It fires the post-key hook unless already inside a hook or a
        /// silent set. It then sends the text, which a hook may have changed, to the command picker
        /// or, by caret position, to the mention picker.
        /// </summary>
        private void OnInputChanged(string text)
        {
            if (!_firingKeyEvent && !_suppressKeyEvent)
            {
                _firingKeyEvent = true;
                Widget.Controller.FireChatKeyDownPost(_inputController);
                _firingKeyEvent = false;
                text = _inputController.Text; // event handlers may have modified text
            }

            // The length check comes first, so empty input never indexes text[0]. Clearing the
            // field therefore closes the command picker.
            if (text.Length > 0 && text[0] is '/' or '.')
            {
                HandleCommandPickerInput(text);
                return;
            }

            // The command picker closes before mention detection, so the two pickers are never
            // open together from this path.
            HideCommandPicker();

            // Looks for an @ mention around the caret. ExtentOffset is the moving end of the
            // selection.
            var mention = Core.MentionParser.FindActiveAt(text, _inputController.Selection.ExtentOffset);
            if (mention.HasValue)
                ShowMentionPicker(mention.Value.Query);
            else
                HideMentionPicker();
        }

        /// <summary>
        /// Splits the text after the prefix into parent tokens and a trailing query. For example,
        /// "/land claim a" gives parents ["land","claim"] and query "a", and the picker lists
        /// subcommands of the resolved parent filtered by "a". With no space, as in ".he", the
        /// whole remainder "he" becomes a top-level query.
        /// </summary>
        private void HandleCommandPickerInput(string text)
        {
            HideMentionPicker();

            // '/' selects server commands. The only other prefix that reaches this method, '.',
            // selects client commands.
            var mode       = text[0] == '/' ? CommandPickerMode.Server : CommandPickerMode.Client;
            var afterPrefix = text[1..];

            if (!afterPrefix.Contains(' '))
            {
                ShowCommandPicker(mode, afterPrefix, null);
                return;
            }

            var tokens  = afterPrefix.Split(' ');
            // Empty tokens from repeated spaces are dropped from the parents. The last token stays
            // even when it is empty, so "/land " queries land's subcommands with "".
            var parents = tokens[..^1].Where(t => t.Length > 0).ToArray();
            var query   = tokens[^1];

            // In "/ x", nothing before the query names a command, so the picker closes.
            if (parents.Length == 0) { HideCommandPicker(); return; }

            // The picker stays open only when the chain resolves to an entry that has subcommands.
            // Unknown commands and leaf commands close it.
            var parent = Widget.Registry.ResolveParent(mode, parents);
            if (parent != null && parent.SubCmd.Count > 0)
                ShowCommandPicker(mode, query, parent);
            else
                HideCommandPicker();
        }

        /// <summary>
        /// Updates the mode, query and parent and resets the selection on every keystroke. The
        /// fade-in plays only if the command picker was hidden before.
        /// </summary>
        private void ShowCommandPicker(CommandPickerMode mode, string query, CommandEntry? parent)
        {
            // This is captured before SetState, because after SetState _pickerMode always has a
            // value.
            var shouldStart = !_pickerMode.HasValue;
            SetState(() =>
            {
                _pickerMode          = mode;
                _pickerQuery         = query;
                _pickerParent        = parent;
                _pickerSelectedIndex = 0;
            });

            StartPickerAnimation(shouldStart);
        }

        private void HideCommandPicker()
        {
            // The early return avoids resetting the shared animation and rebuilding when the
            // picker is already hidden.
            if (!_pickerMode.HasValue) return;
            _pickerAnim?.Reset();
            SetState(() => { _pickerMode = null; _pickerParent = null; });
        }

        /// <summary>
        /// Filters again on every call. Build and key handling each call this, so the selected
        /// index always refers to the list for the current query.
        /// </summary>
        private List<CommandEntry> GetCommandMatches()
        {
            if (!_pickerMode.HasValue) return [];
            return _pickerParent == null
                ? Widget.Registry.Filter(_pickerMode.Value, _pickerQuery)
                : Widget.Registry.FilterSubcommands(_pickerParent, _pickerQuery);
        }

        /// <summary>
        /// Rebuilds the input from the mode prefix, the parent tokens already typed and the chosen
        /// name, and drops the partial query. For example, "/land cl" with "claim" chosen becomes
        /// "/land claim " with the caret at the end. The picker is not hidden here.
        /// </summary>
        private void CommitCommandSelection(CommandEntry cmd)
        {
            if (!_pickerMode.HasValue) return;
            var prefix  = _pickerMode.Value == CommandPickerMode.Server ? "/" : ".";
            var raw     = _inputController.Text[1..];
            // This uses the same tokenising as HandleCommandPickerInput, so the kept parents match
            // the ones that resolved _pickerParent.
            var tokens  = raw.Contains(' ') ? raw.Split(' ')[..^1].Where(t => t.Length > 0).ToArray() : Array.Empty<string>();
            var parPath = tokens.Length > 0 ? string.Join(" ", tokens) + " " : "";
            SetInputTextSilently(prefix + parPath + cmd.Name + " ");
            PlaceCursorAtEndAndFocus();
        }

        private void ShowMentionPicker(string query)
        {
            // As in ShowCommandPicker, the fade-in plays only when the mention picker was hidden
            // before.
            var shouldStart = !_mentionPickerActive;
            SetState(() =>
            {
                _mentionPickerActive = true;
                _mentionQuery = query;
                _mentionSelectedIndex = 0;
            });

            StartPickerAnimation(shouldStart);
        }

        /// <summary>
        /// Rewinds and plays the shared animation only when a picker goes from hidden to shown.
        /// Updates to an open picker leave the animation value where it is.
        /// </summary>
        private void StartPickerAnimation(bool wasHidden)
        {
            if (!wasHidden) return;
            _pickerAnim?.Reset();
            _pickerAnim?.Forward();
        }

        private void HideMentionPicker()
        {
            if (!_mentionPickerActive) return;
            // Rewinding here means the next picker to open starts its fade from the beginning.
            _pickerAnim?.Reset();
            SetState(() => { _mentionPickerActive = false; });
        }

        /// <summary>
        /// Scores every online player with a non-empty name against the current query and drops
        /// scores of 0 or below. It returns up to 20 names, best first. It returns an empty list
        /// while the world or the player list is unavailable.
        /// </summary>
        private List<string> GetMentionMatches()
        {
            var players = Widget.Capi.World?.AllOnlinePlayers;
            if (players == null) return [];
            return [.. players
                .Where(p => !string.IsNullOrEmpty(p.PlayerName))
                .Select(p => (name: p.PlayerName, score: FuzzySearch.Score(p.PlayerName, _mentionQuery)))
                .Where(x => x.score > 0)
                .OrderByDescending(x => x.score)
                .Take(20)
                .Select(x => x.name)];
        }

        private void CommitMentionSelection(string playerName)
        {
            var input = _inputController.Text;
            var pos   = _inputController.Selection.ExtentOffset;
            var mention = Core.MentionParser.FindActiveAt(input, pos);
            // Nothing is replaced if the caret is no longer inside a mention.
            if (!mention.HasValue) return;

            var (atIndex, query) = mention.Value;
            var before       = input[..atIndex];
            var afterStart   = atIndex + 1 + query.Length;
            // The guard keeps a token that ends exactly at the end of the input from slicing past
            // it.
            var after        = afterStart < input.Length ? input[afterStart..] : "";
            var replacement  = $"@{playerName} ";
            SetInputTextSilently(before + replacement + after);
            _inputController.Selection = TextSelection.Collapsed(before.Length + replacement.Length);
            _inputFocusNode.RequestFocus();
            // The picker is hidden explicitly as the last step.
            HideMentionPicker();
        }

        /// <summary>
        /// Calls the pre-key hook for every key, then handles history on Alt+Up and Alt+Down, then
        /// passes the key to the open picker. The command picker takes precedence. Keys left with
        /// Handled false are not consumed here.
        /// </summary>
        private void OnInputKeyDown(KeyboardEvent e)
        {
            _firingKeyEvent = true;
            Widget.Controller.FireChatKeyDownPre(e.KeyCode, _inputController);
            _firingKeyEvent = false;

            // Alt+Up / Alt+Down — message history while editing
            if (e.Alt && e.KeyCode == (int)GlKeys.Up)
            {
                // A null result leaves the current text untouched, while the Down branch below
                // clears the input on null.
                var prev = Widget.Controller.HistoryPrevious();
                if (prev != null)
                {
                    SetInputTextSilently(prev);
                    PlaceCursorAtEndAndFocus();
                }
                e.Handled = true;
                return;
            }
            if (e.Alt && e.KeyCode == (int)GlKeys.Down)
            {
                var next = Widget.Controller.HistoryNext();
                // Stepping past the newest history entry yields null, which empties the input.
                SetInputTextSilently(next ?? "");
                PlaceCursorAtEndAndFocus();
                e.Handled = true;
                return;
            }

            if (_pickerMode.HasValue)
            {
                // The matches are computed once per key press. The commit closure indexes this
                // same list, and its bound check skips an index left over from a longer list.
                var matches = GetCommandMatches();
                HandlePickerKeyDown(e, matches.Count,
                    () => _pickerSelectedIndex,
                    v => _pickerSelectedIndex = v,
                    () => { if (_pickerSelectedIndex < matches.Count) CommitCommandSelection(matches[_pickerSelectedIndex]); },
                    HideCommandPicker);
                // The return keeps the mention branch from also handling a key the command picker
                // has seen.
                return;
            }

            if (_mentionPickerActive)
            {
                var matches = GetMentionMatches();
                HandlePickerKeyDown(e, matches.Count,
                    () => _mentionSelectedIndex,
                    v => _mentionSelectedIndex = v,
                    () => { if (_mentionSelectedIndex < matches.Count) CommitMentionSelection(matches[_mentionSelectedIndex]); },
                    HideMentionPicker);
            }
        }

        /// <summary>
        /// Shared navigation for both pickers. Up and Down move the selection, clamped to [0,
        /// itemCount-1]. Tab or Enter commits, and Escape hides. All four keys are marked handled,
        /// except Enter with no items, which is left to the field so the line is sent as typed.
        /// Other keys are left alone. For example, with 3 items and index 2, Down keeps 2.
        /// </summary>
        private void HandlePickerKeyDown(KeyboardEvent e, int itemCount,
            Func<int> getIndex, Action<int> setIndex, Action commit, Action hide)
        {
            if (e.KeyCode == (int)GlKeys.Up)
            {
                // With no items the key is still consumed but the index is left alone. Otherwise
                // the Down clamp, Math.Min(itemCount - 1, …), would set it to -1.
                if (itemCount == 0) { e.Handled = true; return; }
                SetState(() => setIndex(Math.Max(0, getIndex() - 1)));
                e.Handled = true;
            }
            else if (e.KeyCode == (int)GlKeys.Down)
            {
                if (itemCount == 0) { e.Handled = true; return; }
                SetState(() => setIndex(Math.Min(itemCount - 1, getIndex() + 1)));
                e.Handled = true;
            }
            else if (e.KeyCode == (int)GlKeys.Tab || e.KeyCode == (int)GlKeys.Enter)
            {
                // With nothing to commit, Enter falls through to the field's submit. The commit
                // closures skip an out-of-range index, and the key is marked handled.
                if (itemCount == 0 && e.KeyCode == (int)GlKeys.Enter) return;
                commit();
                e.Handled = true;
            }
            else if (e.KeyCode == (int)GlKeys.Escape)
            {
                hide();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Blank or whitespace-only text is ignored. Otherwise the text goes to the controller, the
        /// input is cleared, both pickers close and focus stays in the field for the next message.
        /// </summary>
        private void SendMessage(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            Widget.Controller.SendMessage(text);
            _inputController.Clear();
            HideCommandPicker();
            HideMentionPicker();
            _inputFocusNode.RequestFocus();
        }

        /// <summary>
        /// Builds the chat box to fill the Stack. It then adds the picker panel, which follows the
        /// input row through _pickerLink, and the channel browser overlay. Everything is wrapped in
        /// fade and slide animations driven by the dialog fields.
        /// </summary>
        public override Widget Build(BuildContext context)
        {
            var sc = GetScrollController(ActiveChannel);
            var theme = Theme.Of(context);
            var cs = theme.ColorScheme;
            var chatBox = new Container(style: new BoxStyle
            {
                Color = cs.Surface.WithAlpha(0.96f),
                CornerRadius = new Vector4(6),
                BorderThickness = 1,
                BorderColor = cs.Border
            },
            child: new Column(
                mainAxisSize: MainAxisSize.Max,
                crossAxisAlignment: CrossAxisAlignment.Stretch,
                children: BuildMainColumnChildren(context, sc)));

            var overlays = new List<Widget> { new Positioned(0f, 0f, 0f, 0f, child: chatBox) };

            if (IsAnyPickerActive)
            {
                Widget pickerPanel;
                // If both flags were ever set, the mention picker would win here. The input paths
                // keep them exclusive.
                if (!_mentionPickerActive)
                {
                    pickerPanel = new CommandPickerWidget(
                        GetCommandMatches(), _pickerSelectedIndex,
                        _pickerMode!.Value, _pickerQuery,
                        CommitCommandSelection);
                }
                else
                {
                    pickerPanel = new PlayerPickerWidget(
                        GetMentionMatches(), _mentionSelectedIndex, _mentionQuery,
                        CommitMentionSelection);
                }

                // The panel fades in with the eased picker animation and falls back to full
                // opacity if no animation exists.
                overlays.Add(new CompositedTransformFollower(
                    link: _pickerLink,
                    child: new Opacity((float)(_pickerCurved?.Value ?? 1), child: pickerPanel)));
            }

            // The browser is added after the picker, so it comes later in the Stack's children.
            if (_showChannelBrowser)
                overlays.Add(new Positioned(0f, 0f, 0f, 0f,
                    child: new ChannelBrowserOverlay(
                        Widget.Controller,
                        ActiveChannel,
                        onSelect: id => SetState(() =>
                        {
                            // Choosing a channel switches to it and closes the browser in the same
                            // rebuild.
                            Widget.Controller.SetActiveChannel(id);
                            _showChannelBrowser = false;
                        }),
                        onClose: () => SetState(() => _showChannelBrowser = false))));

            return new AnimatedOpacity(
                opacity: _dialogOpacity,
                duration: TimeSpan.FromMilliseconds(300),
                curve: Curves.EaseOutCubic,
                child: new AnimatedSlide(
                    offset: _dialogSlideOffset,
                    duration: TimeSpan.FromMilliseconds(300),
                    curve: Curves.EaseOutCubic,
                    child: new Stack(overlays)));
        }

        /// <summary>
        /// The column holds a thin accent strip, the tab bar, the message list and the input row.
        /// Both the tab bar's new-tab action and the channel badge toggle the channel browser.
        /// </summary>
        private List<Widget> BuildMainColumnChildren(BuildContext context, ScrollController sc)
        {
            var theme = Theme.Of(context);
            var cs = theme.ColorScheme;
            return new List<Widget>
            {
                new Container(new BoxStyle { Height = 2, Color = cs.Primary.WithAlpha(0.6f) }),
                new TabBar(
                    Widget.Controller,
                    ActiveChannel,
                    onSelect: ch => SetState(() =>
                    {
                        // The scroll controller for the new channel is picked up on the rebuild
                        // that SetState triggers.
                        Widget.Controller.SetActiveChannel(ch);
                    }),
                    onClose: ch => SetState(() => Widget.Controller.UnpinChannel(ch)),
                    onNewTab: () => SetState(() => _showChannelBrowser = !_showChannelBrowser)),
                new Expanded(child: new ListenableBuilder(Widget.Controller, _ =>
                {
                    // The list rebuilds whenever the controller notifies. Messages are copied into
                    // a list so that itemBuilder indexes a fixed snapshot during this build.
                    var msgs = Widget.Controller.GetMessagesForChannel(ActiveChannel).ToList();
                    // With reverse: true, index 0 sits at the bottom next to the input, which is
                    // why offset 0 shows the newest messages. Each row has a fixed 44-unit extent
                    // and is keyed by message Id.
                    return new Scrollbar(
                        controller: sc,
                        child: new ListView(
                            itemBuilder: (_, index) =>
                                new Padding(EdgeInsets.Only(bottom: 4),
                                    child: new ChatMessageBlock(
                                        msgs[index],
                                        onReply: InsertReply,
                                        key: new ValueKey<int>(msgs[index].Id))),
                            itemCount: msgs.Count,
                            itemExtent: 44f,
                            reverse: true,
                            controller: sc,
                            applyVerticalDeviceCurvature: true,
                            applyVerticalEdgeEffect: true,
                            scrollDirection: Axis.Vertical));
                })),

                // Input row wrapped in CompositedTransformTarget so CompositedTransformFollower
                // (used for picker panels above) can anchor to the editor's live layout rect.
                new CompositedTransformTarget(
                    _pickerLink,
                    new Container(
                        style: new BoxStyle
                        {
                            Color = cs.Background.WithAlpha(0.95f),
                            BorderThickness = 1,
                            BorderColor = cs.Border.WithAlpha(0.7f),
                        },
                        child: new Padding(EdgeInsets.Only(10, 8, 10, 9),
                            child: new Column(mainAxisSize: MainAxisSize.Min, crossAxisAlignment: CrossAxisAlignment.Stretch, children: new Widget[]
                            {
                                new Row(mainAxisSize: MainAxisSize.Max, crossAxisAlignment: CrossAxisAlignment.Center, spacing: 8, children: new Widget[]
                                {
                                    new ChannelBadge(
                                        Widget.Controller.GetGroupName(ActiveChannel),
                                        onTap: () => SetState(() => _showChannelBrowser = !_showChannelBrowser)),

                                    new Expanded(flex: 1, child: new TextField(
                                        controller: _inputController,
                                        focusNode: _inputFocusNode,
                                        onSubmitted: SendMessage,
                                        onChanged: OnInputChanged,
                                        onKeyDown: OnInputKeyDown,
                                        style: theme.TextFieldStyle with { Height = 32f })),
                                }),

                                new AnimatedSize(
                                    duration: TimeSpan.FromMilliseconds(200),
                                    curve: Curves.EaseInOut,
                                    child: IsAnyPickerActive
                                        ? new NavHints()
                                        : new SizedBox()),
                            })))),
            };
        }

        /// <summary>
        /// Removes the dialog-open subscription first, then disposes every controller, focus node,
        /// ticker, animation and per-channel scroll controller this state created.
        /// </summary>
        public override void Dispose()
        {
            Widget.Controller.OnDialogOpened -= HandleDialogOpened;
            _inputController.Dispose();
            _inputFocusNode.Dispose();
            _focusTicker?.Dispose();
            _pickerAnim?.Dispose();
            foreach (var sc in _scrollControllers.Values) sc.Dispose();
            base.Dispose();
        }
    }
}
