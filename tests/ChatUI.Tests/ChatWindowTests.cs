/*
 * Plays scripted sessions against the chat dialog and checks the text it shows or the controller
 * behind it. Splitting the output on the dialog's header gives one chunk per screen dump, with
 * index 0 holding what came before the first dump, while Window takes only the last dump as lines.
 * Two tests start the game themselves: one keeps a StandInGame so it can attach handlers between
 * runs, and one reuses a data folder across two runs.
 */
using ChatUI.Core;
using ChatUI.Widgets.Chat;
using Gui.Widgets.Framework;
using Gui.Widgets.Painting;
using StandIn;

namespace ChatUI.Tests;

public class ChatWindowTests
{
    private const string Players = """
        player Me
        player Bob
        player Bobby
        group 5 Traders
        start
        """;

    /// <summary>
    /// Returns the whole shown lines of the chat dialog's last dump, so asserts can match a line
    /// exactly.
    /// </summary>
    private static List<string> Window(string output) => Play.LastScreenOf(output, "HudDialogChatReplacement");

    [Fact]
    public void WindowListsTheChannelsLinesNewestLast()
    {
        var window = Window(Play.Script(Players + """

            say Bob 0 first
            chat 5 OthersMessage elsewhere
            say Bobby 0 second
            hotkey chatdialog
            screen
            """));
        // Keeps only known words so other screen text doesn't matter. The Traders line stays out
        // of General, each sender is listed above its text, and older lines come first.
        var lines = window.Where(l => l is "Bob" or "first" or "Bobby" or "second" or "elsewhere").ToList();
        Assert.Equal(["Bob", "first", "Bobby", "second"], lines);
    }

    [Fact]
    public void OpensInEachMode()
    {
        var output = Play.Script(Players + """

            hotkey chatui-servercommand
            screen
            close
            hotkey chatui-clientcommand
            screen
            close
            hotkey chatdialog
            screen
            """);
        var screens = output.Split("== HudDialogChatReplacement");
        // Each hotkey prefills the input. The server command key puts "/" and opens the server
        // picker, the client key puts "." with the client picker, and the chat key leaves the
        // input empty with no picker. The close between them makes each start from a closed
        // dialog.
        Assert.Contains("> /\n", screens[1]);
        Assert.Contains("Server commands", screens[1]);
        Assert.Contains("> .\n", screens[2]);
        Assert.Contains("Client commands", screens[2]);
        Assert.Contains("> \n", screens[3]);
        Assert.DoesNotContain("commands", screens[3]);
    }

    [Fact]
    public void SendsPlainLinesToTheServerAndDotLinesAsClientCommands()
    {
        // ".help" goes to the game as a client command and "hello" goes to the server in group 0.
        // The three spaces are neither sent nor cleared, so the input ends as ">    ".
        var output = Play.Script(Players + "\nhotkey chatdialog\ntype .help\nkey Escape\nkey Enter\ntype hello\nkey Enter\ntype    \nkey Enter\nscreen");
        Assert.Contains("client command: .help\n", output);
        Assert.Equal(["server got [group 0]: hello"], output.Split('\n').Where(l => l.StartsWith("server got")));
        Assert.Equal(["Me", "hello", "# General", ">    "], Window(output).TakeLast(4));
    }

    [Fact]
    public void MentionPickerFiltersPlayersAndCommits()
    {
        var output = Play.Script(Players + """

            hotkey chatdialog
            type hi @b
            screen
            key Tab
            type @zz
            screen
            """);
        var screens = output.Split("== HudDialogChatReplacement");
        // "@b" lists both matching players but not Me, with the Tab hint after the highlighted
        // first one; Tab then writes "@Bob " into the line.
        Assert.Contains("Mention a player\n2 online\nBob\nTab\nBobby\n", screens[1]);
        Assert.Contains("> hi @Bob @zz\n", screens[2]);
        Assert.Contains("No matching player\nNo online player matches \"zz\"", screens[2]);
    }

    [Fact]
    public void ReplyPutsTheSenderInTheInput()
    {
        var output = Play.Script(Players + """

            say Bob 0 hi there
            hotkey chatdialog
            type ok
            hover hi there
            tap reply.svg
            screen
            """);
        // The reply button shows on hover; tapping it appends "@Bob " after "ok", adding a space
        // between them.
        Assert.Contains("> ok @Bob ", Window(output));
    }

    [Fact]
    public void HistoryWalksSentLines()
    {
        var output = Play.Script(Players + """

            hotkey chatdialog
            type one
            key Enter
            type two
            key Enter
            key Up alt
            screen
            key Up alt
            key Up alt
            screen
            key Down alt
            screen
            key Down alt
            screen
            """);
        var inputs = output.Split('\n').Where(l => l.StartsWith("> ")).ToList();
        // Alt+Up walks back from the newest sent line and stops at the oldest, so the third Up
        // still shows "one". Alt+Down past the newest empties the input.
        Assert.Equal(["> two", "> one", "> two", "> "], inputs);
    }

    [Fact]
    public void TappingALinkHandsItToTheGame()
    {
        var output = Play.Script(Players + """

            say Bob 0 see <a href="https://example.org">site</a> now
            hotkey chatdialog
            tap site
            """);
        Assert.Contains("link: https://example.org", output);
    }

    [Fact]
    public void LayoutIsSavedOnCloseAndUsedOnTheNextStart()
    {
        var data = Play.NewDataFolder();
        Play.Script(Players + "\nhotkey chatdialog\nwindow 100 200 500 300\nclose", data);
        var file = Path.Combine(data, "chatui.json");
        // Closing the dialog writes the layout set by the window command into chatui.json in the
        // data folder.
        Assert.Contains("\"WindowX\": 100", File.ReadAllText(file));
        // Edits the saved scale. The Replace needs the file to hold exactly "\"ChatUiScale\": 1";
        // otherwise nothing changes and the last assert fails.
        File.WriteAllText(file, File.ReadAllText(file).Replace("\"ChatUiScale\": 1", "\"ChatUiScale\": 1.5"));

        var output = Play.Script(Players + "\nhotkey chatdialog\nscreen", data);
        // The next start in the same folder reads the position, size and edited scale.
        Assert.Contains("== HudDialogChatReplacement pos 100,200 size 500,300 scale 1.5", output);
    }

    [Fact]
    public void AnotherModChangesTheInputThroughTheKeyHooks()
    {
        var output = new StringWriter();
        var game = new StandInGame(Play.NewDataFolder(), output);
        // Uses the same game across both Run calls, so the handlers added in between see the
        // typing that follows.
        game.Run(new StringReader(Players + "\nhotkey chatdialog"));
        var controller = ChatModSystem.Instance!.Controller!;
        var keys = new List<int>();
        controller.OnChatKeyDownPre += (key, _) => keys.Add(key);
        controller.OnChatKeyDownPost += input => input.Text = input.Text.Replace(":)", "☺");

        game.Run(new StringReader("type hi :)\nscreen"));
        // The Pre hook fires once per typed character, and "hi :)" is five characters.
        Assert.Equal(5, keys.Count);
        // The Post hook gets the input after each key and may rewrite its text.
        Assert.Contains("> hi ☺", Play.LastScreenOf(output.ToString(), "HudDialogChatReplacement"));
    }

    [Fact]
    public void LinesMentioningTheLocalPlayerAreMarked()
    {
        Play.Script(Players + "\nsay Bob 0 hey @Me\nsay Bob 0 hey @Mel");
        var messages = ChatModSystem.Instance!.Controller!.GetMessagesForChannel(0).ToList();
        // Newest comes first, so messages[0] is "hey @Mel". That line only starts with the
        // player's name and gets no mark, while "hey @Me" does.
        Assert.False(HasStripe(messages[0]));
        Assert.True(HasStripe(messages[1]));
    }

    /// <summary>
    /// Builds one message block on its own and detects the mark as a Container 2 wide.
    /// </summary>
    private static bool HasStripe(ChatMessage message) =>
        new BuildOwner().MountRoot(new ChatMessageBlock(message)).DescendantsAndSelf()
            .Select(e => e.Widget).OfType<Container>().Any(c => c.Style.Width == 2f);
}
