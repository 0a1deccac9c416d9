/*
 * Tests MentionParser's detection of the @-query under the caret, its whole-word, same-case
 * mention matching and its highlight span splitting. A last test checks that CommandRow draws its
 * name with the typed part in another colour. It mounts the row with a fresh BuildOwner and reads
 * the first RichText in the element tree.
 */
using ChatUI.Core;
using ChatUI.Widgets.Pickers;
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Spans;

namespace ChatUI.Tests;

public class MentionParserTests
{
    [Theory]
    [InlineData("hi @ab", 6, 3, "ab")]
    [InlineData("hi @ab", 99, 3, "ab")]
    [InlineData("@", 1, 0, "")]
    [InlineData("hi @ab cd", 5, 3, "a")]
    public void FindActiveAtFindsTheWordBeforeTheCaret(string text, int caret, int start, string query)
    {
        Assert.Equal((start, query), MentionParser.FindActiveAt(text, caret));
    }

    /// <summary>
    /// No query when the caret is before the @, when the text is empty, when the @ sits inside a
    /// word such as "mail@ab", or when a space lies between the @ and the caret.
    /// </summary>
    [Theory]
    [InlineData("hi @ab", 0)]
    [InlineData("", 3)]
    [InlineData("mail@ab", 7)]
    [InlineData("hi @ab cd", 9)]
    public void FindActiveAtNeedsAnAtStartingAWord(string text, int caret)
    {
        Assert.Null(MentionParser.FindActiveAt(text, caret));
    }

    [Theory]
    [InlineData("hey @Bob", true)]
    [InlineData("@Bob!", true)]
    [InlineData("hey @Bobby", false)]
    [InlineData("hey @bob", false)]
    [InlineData("x@Bob", false)]
    [InlineData("x@Bob @Bob", true)]
    public void ContainsMentionNeedsAWholeWordInTheSameCase(string text, bool expected)
    {
        Assert.Equal(expected, MentionParser.ContainsMention(text, "Bob"));
    }

    [Fact]
    public void HighlightedSpansSplitAroundTheFirstMatch()
    {
        var normal = new SpanStyle();
        var accent = new SpanStyle();
        // "LE" matches "le" regardless of case, yet the spans keep the source casing; with no
        // match a single span comes back.
        var spans = MentionParser.BuildHighlightedSpans("Alexa", "LE", normal, accent);
        Assert.Equal(["A", "le", "xa"], spans.Select(s => s.Text));
        Assert.Equal([normal, accent, normal], spans.Select(s => s.Style));
        Assert.Single(MentionParser.BuildHighlightedSpans("Alexa", "zz", normal, accent));
    }

    [Fact]
    public void CommandRowHighlightsTheTypedPart()
    {
        var row = new CommandRow(new CommandEntry { Name = "land" }, false, CommandPickerMode.Server, "la", () => { });
        var root = new BuildOwner().MountRoot(row);
        var spans = root.DescendantsAndSelf().Select(e => e.Widget).OfType<RichText>().First().Span.Children;
        Assert.Equal(["la", "nd"], spans.Select(s => s.Text));
        Assert.NotEqual(spans[0].Style!.Color, spans[1].Style!.Color);
    }
}
