// Plays a script through the stand-in game in this process and answers what it printed.
using StandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChatUI.Tests;

internal static class Play
{
    public static string Script(string script, string? dataFolder = null)
    {
        var output = new StringWriter();
        new StandInGame(dataFolder ?? NewDataFolder(), output).Run(new StringReader(script));
        return output.ToString();
    }

    public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "chatui-tests", Guid.NewGuid().ToString("N"));

    /// <summary>The lines the last "screen" printed for one window, empty lines left out.</summary>
    public static List<string> LastScreenOf(string output, string window)
    {
        var lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
        var start = lines.FindLastIndex(l => l.StartsWith("== " + window));
        Assert.True(start >= 0, $"no screen of {window} in:\n{output}");
        return lines.Skip(start + 1).TakeWhile(l => !l.StartsWith("== ")).ToList();
    }
}
