/*
 * Plays scripted game sessions through Play and reads the lines that the last "screen" printed for
 * HudChatOverlay. The tests cover shown lines and their fading after ticks, an empty overlay while
 * the chat window is open, the nine-card limit and system-only lines after a channel switch. A
 * last test checks HudMessage timing directly.
 */
using ChatUI.Core;
using ChatUI.Hud;
using Vintagestory.API.Common;

namespace ChatUI.Tests;

public class OverlayTests
{
    [Fact]
    public void OverlayShowsLinesThenFades()
    {
        var output = Play.Script("""
            player Me
            player Bob
            start
            say Bob 0 hi @Me
            chat 0 CommandSuccess Done
            screen
            tick 30
            screen
            """);
        // Cutting the output before the last overlay header makes LastScreenOf return the first
        // screen. A CommandSuccess line shows "System" as sender, and "# General" is the channel
        // label.
        var first = output[..output.LastIndexOf("== HudChatOverlay")];
        Assert.Equal(["Bob", "hi @Me", "System", "Done", "# General"], Play.LastScreenOf(first, "HudChatOverlay"));
        // After "tick 30" both cards have faded, so the overlay prints nothing.
        Assert.Empty(Play.LastScreenOf(output, "HudChatOverlay"));
    }

    [Fact]
    public void OverlayIsEmptyWhileTheWindowIsOpen()
    {
        var output = Play.Script("""
            player Me
            start
            chat 0 Notification Restart soon
            hotkey chatdialog
            screen
            """);
        Assert.Empty(Play.LastScreenOf(output, "HudChatOverlay"));
    }

    [Fact]
    public void OverlayKeepsNineCardsAtMost()
    {
        var lines = string.Join("\n", Enumerable.Range(1, 12).Select(i => $"chat 0 Notification line{i}"));
        var output = Play.Script($"player Me\nstart\n{lines}\nscreen");
        // Keeping only the "line" rows drops the sender and channel rows. Of twelve notifications,
        // line1 to line3 are gone.
        var shown = Play.LastScreenOf(output, "HudChatOverlay").Where(l => l.StartsWith("line")).ToList();
        Assert.Equal(Enumerable.Range(4, 9).Select(i => $"line{i}"), shown);
    }

    [Fact]
    public void ChannelSwitchKeepsOnlySystemLines()
    {
        var output = Play.Script("""
            player Me
            player Bob
            group 5 Traders
            start
            say Bob 0 plain line
            chat 0 CommandError Not allowed
            chat 5 OthersMessage trade line
            hotkey chatdialog
            tap Traders
            close
            screen
            """);
        // After switching to Traders, Bob's General line and even the Traders chat line are gone,
        // and only the CommandError line stays.
        Assert.Equal(["System", "Not allowed", "# Traders"], Play.LastScreenOf(output, "HudChatOverlay"));
    }

    [Fact]
    public void HudMessageStaysVisibleByLengthThenFadesLinearly()
    {
        var message = new HudMessage(new ChatMessage { Message = new string('x', 100) });
        // 100 characters give 8 seconds of full visibility and 500 give 20. Opacity is 1 at the
        // end of that time, 0.5 halfway through FadeTime, and fully faded once FadeTime has
        // passed.
        Assert.Equal(8.0, message.VisibleTime, 6);
        message.Age = 8.0;
        Assert.Equal(1f, message.CurrentOpacity);
        message.Age = 8.0 + HudMessage.FadeTime / 2;
        Assert.Equal(0.5f, message.CurrentOpacity, 3);
        Assert.False(message.IsFullyFaded);
        message.Age = 8.0 + HudMessage.FadeTime;
        Assert.True(message.IsFullyFaded);

        Assert.Equal(20.0, new HudMessage(new ChatMessage { Message = new string('x', 500) }).VisibleTime);
    }
}
