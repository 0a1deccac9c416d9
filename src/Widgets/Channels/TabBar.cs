/*
 * The row of channel tabs at the top of the chat window: a Tab for each tab the controller keeps, named
 * by the controller, marked when it is the active channel and showing its unread count, then the browse
 * button. Each callback receives the channel id of its tab.
 */
using ChatUI.Core;
using Gui.Widgets.Framework;
using Gui.Widgets.Layout;

namespace ChatUI.Widgets.Channels;

internal class TabBar : StatelessWidget
{
    public TabBar(ChatController controller, int activeChannel, Action<int> onSelect, Action<int> onClose, Action onNewTab)
        : base(null)
    {
        Controller = controller;
        ActiveChannel = activeChannel;
        OnSelect = onSelect;
        OnClose = onClose;
        OnNewTab = onNewTab;
    }

    public ChatController Controller { get; }
    public int ActiveChannel { get; }
    public Action<int> OnSelect { get; }
    public Action<int> OnClose { get; }
    public Action OnNewTab { get; }

    /// <summary>
    /// The row is built again whenever the controller notifies, so a tab for a new channel and the
    /// unread counts appear as lines arrive.
    /// </summary>
    public override Widget Build(BuildContext context) => new ListenableBuilder(Controller, _ =>
    {
        var children = Controller.Tabs
            .Select(id => (Widget)new Tab(
                Controller.GetGroupName(id),
                id == ActiveChannel,
                Controller.GetUnreadCount(id),
                () => OnSelect(id),
                () => OnClose(id)))
            .ToList();
        children.Add(new BrowseButton(OnNewTab));
        return new Padding(EdgeInsets.Symmetric(4, 6), new Row(spacing: 4, children: children));
    });
}
