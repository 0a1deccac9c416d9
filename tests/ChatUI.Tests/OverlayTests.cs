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
        var first = output[..output.LastIndexOf("== HudChatOverlay")];
        Assert.Equal(["Bob", "hi @Me", "System", "Done", "# General"], Play.LastScreenOf(first, "HudChatOverlay"));
        Assert.Empty(Play.LastScreenOf(output, "HudChatOverlay"));
    }
}
