/*
 * Runs scripted sessions through Play.Script and checks either the listed screen text or the chat
 * controller itself. Each screen dump starts with a "== HudDialogChatReplacement" header.
 * Splitting on that header leaves whatever came before the first dump at index 0, and each later
 * dump follows in order.
 */
using Vintagestory.API.Common;

namespace ChatUI.Tests;

public class ChannelTests
{
    /// <summary>
    /// Sets up two players, group 5 named Traders, one General line from Bob and one Traders line,
    /// all before the chat dialog opens.
    /// </summary>
    private const string Session = """
        player Me
        player Bob
        group 5 Traders
        start
        say Bob 0 hello all
        chat 5 OthersMessage <strong>Ann:</strong> selling
        hotkey chatdialog
        """;

    [Fact]
    public void TabsSelectCountUnreadAndClose()
    {
        var output = Play.Script(Session + """

            chat 7 OthersMessage arrives while open
            screen
            tap Traders
            screen
            hover Traders
            tap ×
            screen
            """);
        var screens = output.Split("== HudDialogChatReplacement");
        // Tabs read as a name followed by its unread count. General is active, so it shows no
        // count, Traders shows 1, and group 7, which gets a tab on its first line, also shows 1.
        Assert.Contains("General\nTraders\n1\n7\n1\n", screens[1]);
        Assert.Contains("hello all", screens[1]);
        // After tapping Traders its count is gone, while 7 keeps its 1; the "# Traders" label
        // below the lines names the active channel.
        Assert.Contains("General\nTraders\n7\n1\n[icon menu.svg]\n", screens[2]);
        Assert.Contains("Ann\nselling\n# Traders\n", screens[2]);
        // The slice drops the rest of the header line, so the dump must begin with General's tab.
        // Closing Traders with the × shown on hover removes its tab and falls back to General.
        Assert.StartsWith("General\n7\n1\n", screens[3][(screens[3].IndexOf('\n') + 1)..]);
        Assert.DoesNotContain("Traders", screens[3]);
        Assert.Contains("hello all\n# General\n", screens[3]);
    }

    [Fact]
    public void BrowserListsChannelsAndSwitches()
    {
        var output = Play.Script(Session + """

            tap menu.svg
            screen
            tap # Traders
            screen
            tap # Traders
            tap ×
            screen
            """);
        var screens = output.Split("== HudDialogChatReplacement");
        // The browser lists every channel as "# name", with ✓ after the active one.
        Assert.Contains("Channels\n×\n# General\n✓\n# Traders\n", screens[1]);
        // Picking a channel switches to it and closes the browser.
        Assert.Contains("Ann\nselling\n# Traders\n", screens[2]);
        Assert.DoesNotContain("Channels", screens[2]);
        Assert.DoesNotContain("Channels", screens[3]);
    }

    [Fact]
    public void ControllerChannelRules()
    {
        Play.Script("""
            player Me
            group 5 Traders
            start
            chat 7 OthersMessage seven
            chat -3 Notification everywhere
            chat 5 OthersMessage five
            chat 5 OthersMessage five again
            """);
        // Instance holds the mod that the last script run started.
        var controller = ChatModSystem.Instance!.Controller!;
        // General comes first, then the other tabs in order of first arrival. The -3 all-groups
        // line opens no tab and counts as unread nowhere.
        Assert.Equal([0, 7, 5], controller.Tabs);
        Assert.Equal(2, controller.GetUnreadCount(5));
        Assert.Equal(0, controller.GetUnreadCount(-3));
        // Lines come newest first, and the all-groups line also joins channel 5.
        Assert.Equal(["five again", "five", "everywhere"], controller.GetMessagesForChannel(5).Select(m => m.Message));
        // Known groups give their names; 7 was never named by a group line, so its number is used.
        Assert.Equal(["General", "Server info", "Traders", "7"], new[] { 0, -1, 5, 7 }.Select(controller.GetGroupName));

        controller.SetActiveChannel(5);
        Assert.Equal(0, controller.GetUnreadCount(5));
        // Unpinning the active channel moves to General and drops the tab.
        controller.UnpinChannel(5);
        Assert.Equal(0, controller.ActiveChannel);
        Assert.Equal([0, 7], controller.Tabs);
        // "everywhere" arrived after "seven", so it is channel 7's newest line.
        Assert.Equal(EnumChatType.Notification, controller.GetMessagesForChannel(7).First().ChatType);
    }
}
