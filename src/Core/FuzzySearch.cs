/*
 * Scores how well a name matches what was typed, ignoring case: a prefix scores highest, then a
 * substring, then the query's letters in order with others between them. An empty query matches every
 * name with one score, and no match scores 0.
 */
namespace ChatUI.Core;

public static class FuzzySearch {
    public static int Score(string candidate, string query) {
        if (string.IsNullOrEmpty(query)) {
            return 1;
        }
        if (candidate.StartsWith(query, StringComparison.OrdinalIgnoreCase)) {
            return 3;
        }
        if (candidate.Contains(query, StringComparison.OrdinalIgnoreCase)) {
            return 2;
        }

        var matched = 0;
        foreach (var c in candidate) {
            if (matched < query.Length && char.ToLowerInvariant(c) == char.ToLowerInvariant(query[matched])) {
                matched++;
            }
        }
        return matched == query.Length ? 1 : 0;
    }
}
