/*
 * Pure string helpers with no shared state. FindActiveAt walks back from the cursor to find an @
 * word and returns where it starts and what has been typed. ContainsMention scans forward through
 * each @name occurrence and accepts the first one with a proper boundary on both sides.
 * BuildHighlightedSpans splits a name around the first case-insensitive match of the query into
 * styled TextSpans. Both scanners use IsWordChar as their boundary rule.
 */
using System.Collections.Generic;
using Gui.Rendering.Text;
using Gui.Widgets.Spans;

namespace ChatUI.Core;

/// <summary>Pure-text parsing for @mention autocomplete (no Gui runtime calls).</summary>
public static class MentionParser {
    /// <summary>
    /// Returns the @-word the cursor is currently inside, or null if there is no
    /// active @ trigger. The word must start at the beginning of the text or after
    /// whitespace, and must not contain whitespace between @ and cursor.
    /// </summary>
    public static (int TriggerStart, string Query)? FindActiveAt(string text, int cursorPos) {
        // A cursor at 0 has nothing before it, so no trigger is possible.
        if (string.IsNullOrEmpty(text) || cursorPos <= 0) {
            return null;
        }

        // A cursor past the end is clamped to the text length so indexing stays in range.
        var end = System.Math.Min(cursorPos, text.Length);

        // Walk back from cursor to find the @
        var atPos = end - 1;
        // The walk stops at any character that is not a word character, including whitespace, so
        // the @ must sit directly before the typed word.
        while (atPos >= 0 && IsWordChar(text[atPos])) {
            atPos--;
        }

        // Running off the start, or stopping on a character other than @, means there is no
        // trigger.
        if (atPos < 0 || text[atPos] != '@') {
            return null;
        }

        // Require @ to be at start or preceded by whitespace
        if (atPos > 0 && !char.IsWhiteSpace(text[atPos - 1])) {
            return null;
        }

        // The query may be empty when the cursor is right after the @, and text after the cursor
        // is ignored. For "hi @ab" with cursor 6, the walk stops at index 3 and the result is (3,
        // "ab").
        var query = text.Substring(atPos + 1, end - atPos - 1);
        return (atPos, query);
    }

    /// <summary>
    /// Returns true if <paramref name="text"/> contains @<paramref name="playerName"/>
    /// as a whole-word mention (case-sensitive).
    /// </summary>
    public static bool ContainsMention(string text, string playerName) {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(playerName)) {
            return false;
        }

        // The Ordinal search below makes the match case-sensitive.
        var needle = "@" + playerName;
        var start  = 0;
        while (true) {
            start = text.IndexOf(needle, start, System.StringComparison.Ordinal);
            if (start < 0) {
                return false;
            }

            // As in FindActiveAt, the @ must start the text or follow whitespace.
            var beforeOk = start == 0 || char.IsWhiteSpace(text[start - 1]);
            var afterIdx = start + needle.Length;
            // This rejects longer names that begin with playerName: "@Bob" does not count inside
            // "@Bobby", but it does in "@Bob!".
            var afterOk  = afterIdx >= text.Length || !IsWordChar(text[afterIdx]);
            if (beforeOk && afterOk) {
                return true;
            }

            // The search resumes past this occurrence, and the needle is at least two characters
            // long, so the loop always ends.
            start = afterIdx;
        }
    }

    /// <summary>
    /// Builds the spans for "prefix+match+suffix". If <paramref name="query"/> is empty
    /// or not found (case-insensitive), returns a single span with the full name.
    /// </summary>
    public static List<TextSpan> BuildHighlightedSpans(
        string      fullName,
        string      query,
        SpanStyle   normalStyle,
        SpanStyle   highlightStyle) {
        var spans = new List<TextSpan>();
        if (string.IsNullOrEmpty(query)) {
            spans.Add(new TextSpan(fullName, style: normalStyle));
            return spans;
        }

        // Only the first occurrence is highlighted. For "Alexa" with query "LE", matchPos is 1 and
        // the spans are "A", then "le" highlighted, then "xa".
        var matchPos = fullName.IndexOf(query, System.StringComparison.OrdinalIgnoreCase);
        if (matchPos < 0) {
            spans.Add(new TextSpan(fullName, style: normalStyle));
            return spans;
        }

        // An empty prefix is skipped, so a match at index 0 starts with the highlighted span.
        if (matchPos > 0) {
            spans.Add(new TextSpan(fullName[..matchPos], style: normalStyle));
        }

        // The highlighted text is taken from fullName, so it keeps the name's casing rather than
        // the query's.
        spans.Add(new TextSpan(fullName.Substring(matchPos, query.Length), style: highlightStyle));

        var afterMatch = matchPos + query.Length;
        if (afterMatch < fullName.Length) {
            spans.Add(new TextSpan(fullName[afterMatch..], style: normalStyle));
        }

        return spans;
    }

    /// <summary>
    /// Letters, digits and underscore make up a name. This decides where the backward walk stops
    /// and whether a mention is followed by more of a name.
    /// </summary>
    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
}
