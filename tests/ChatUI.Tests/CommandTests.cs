/*
 * Checks the command picker through scripted sessions, and the search and registry classes
 * directly. Before the start, Commands registers the server commands land (with subcommands claim
 * and unclaim) and help, plus the client command zoom; text after "|" is a description. Screens
 * come from splitting the output on the dialog's header, so index 0 holds what came before the
 * first dump.
 */
using ChatUI.Core;

namespace ChatUI.Tests;

public class CommandTests
{
    private const string Commands = """
        player Me
        command server land claim | Claims land
        command server land unclaim
        command server help
        command client zoom
        start
        """;

    [Fact]
    public void CommandPickerListsSubcommandsAndCommits()
    {
        var output = Play.Script(Commands + """

            hotkey chatui-servercommand
            screen
            type la
            key Tab
            screen
            type cl
            key Enter
            screen
            """);
        var screens = output.Split("== HudDialogChatReplacement");
        // Only top-level commands are counted, each shown as its name then its full call.
        Assert.Contains("Server commands\n2 available\nland\n/land\n", screens[1]);
        Assert.Contains("help\n/help\n", screens[1]);
        // Tab commits the highlighted "land" with a trailing space, and the picker turns to its
        // subcommands with their descriptions.
        Assert.Contains("> /land \n", screens[2]);
        Assert.Contains("claim\n/land claim\nClaims land\n", screens[2]);
        Assert.Contains("unclaim\n/land unclaim\n", screens[2]);
        // Enter on a highlighted subcommand commits it instead of sending the line. Claim has no
        // subcommands, so the picker closes.
        Assert.Contains("> /land claim \n", screens[3]);
        Assert.DoesNotContain("Server commands", screens[3]);
    }

    /// <summary>
    /// While the slash word is still being typed, the top picker stays open. After a space it opens
    /// only for a known command, matched in upper or lower case, that has subcommands.
    /// </summary>
    [Theory]
    [InlineData("/ x", false)]
    [InlineData("/land ", true)]
    [InlineData("/LAND  cl", true)]
    [InlineData("/help ", false)]
    [InlineData("/nope ", false)]
    [InlineData("/zzz", true)]
    public void InputOpensThePickerOnlyForAKnownParentWithSubcommands(string input, bool open)
    {
        var output = Play.Script(Commands + $"\nhotkey chatdialog\ntype {input}\nscreen");
        Assert.Equal(open, Play.LastScreenOf(output, "HudDialogChatReplacement").Contains("Server commands"));
    }

    [Fact]
    public void PickerKeysClampAtBothEnds()
    {
        var output = Play.Script(Commands + """

            hotkey chatui-servercommand
            key Up
            screen
            key Down
            key Down
            key Down
            screen
            key Escape
            screen
            """);
        var screens = output.Split("== HudDialogChatReplacement");
        // Up on the first item keeps the Tab hint on land, and three Downs over two items stop on
        // help.
        Assert.Contains("/land\nTab\nhelp\n/help\n", screens[1]);
        Assert.Contains("/land\nhelp\n/help\nTab\n", screens[2]);
        // Escape closes the picker but leaves the "/".
        Assert.DoesNotContain("Server commands", screens[3]);
        Assert.Contains("> /\n", screens[3]);
    }

    [Fact]
    public void PickerWithNoItemsIgnoresDownAndSendsTheLineOnEnter()
    {
        var output = Play.Script(Commands + """

            hotkey chatui-servercommand
            type zzz
            key Down
            screen
            key Enter
            screen
            """);
        var screens = output.Split("== HudDialogChatReplacement");
        Assert.Contains("> /zzz", screens[1]);
        // With nothing to highlight, Enter sends the line to the server and clears the input.
        Assert.Contains("Nothing matches /zzz", screens[1]);
        // The server line is written after the first dump and before the next header, so it lands
        // in screens[1].
        Assert.Contains("server got [group 0]: /zzz\n", screens[1]);
        Assert.Contains("> \n", screens[2]);
        Assert.DoesNotContain("Nothing matches", screens[2]);
    }

    [Fact]
    public void ClientPickerListsTheClientsCommands()
    {
        var output = Play.Script(Commands + "\nhotkey chatui-clientcommand\nscreen");
        var window = Play.LastScreenOf(output, "HudDialogChatReplacement");
        Assert.Contains("Client commands", window);
        Assert.Contains(".zoom", window);
        Assert.DoesNotContain("/land", window);
    }

    [Fact]
    public void FuzzySearchRanksPrefixThenSubstringThenLetters()
    {
        // Prefix matches beat substring matches in upper or lower case, and substrings beat
        // letters found in order. A name without the letters in order scores 0, and an empty query
        // gives every name the same score.
        Assert.True(FuzzySearch.Score("Landmark", "lan") > FuzzySearch.Score("island", "LAN"));
        Assert.True(FuzzySearch.Score("island", "lan") > FuzzySearch.Score("lagoon", "lan"));
        Assert.True(FuzzySearch.Score("lagoon", "lan") > 0);
        Assert.Equal(0, FuzzySearch.Score("help", "lan"));
        Assert.Equal(FuzzySearch.Score("help", ""), FuzzySearch.Score("land", ""));
    }

    [Fact]
    public void FilterKeepsMatchesBestFirstAndResolveParentWalksWholeNames()
    {
        var claim = new CommandEntry { Name = "claim" };
        // Only Filter and ResolveParent are used, and they read the ServerCommands set here.
        var registry = new CommandRegistry(null!)
        {
            ServerCommands =
            [
                new CommandEntry { Name = "island" },
                new CommandEntry { Name = "land", SubCmd = [claim] },
                new CommandEntry { Name = "help" },
            ]
        };
        // help scores 0 and is dropped, and land, a prefix match, comes before island.
        Assert.Equal(["land", "island"], registry.Filter(CommandPickerMode.Server, "lan").Select(c => c.Name));
        // Walks the words case-insensitively down through subcommands to the last one.
        Assert.Same(claim, registry.ResolveParent(CommandPickerMode.Server, ["LAND", "Claim"]));
        // A partial word or an unknown subcommand matches nothing.
        Assert.Null(registry.ResolveParent(CommandPickerMode.Server, ["lan"]));
        Assert.Null(registry.ResolveParent(CommandPickerMode.Server, ["land", "nope"]));
    }
}
