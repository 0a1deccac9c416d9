/*
 * The commands the command picker offers. Server commands are those the mod's server side sent when the
 * player joined; client commands are read from the game's client API on every call, so commands that
 * other mods register later are there too. Filter and FilterSubcommands keep the names that FuzzySearch
 * scores above 0, best first, and ResolveParent walks typed names down through the subcommands.
 */
using Vintagestory.API.Client;

namespace ChatUI.Core;

public class CommandRegistry {
    private readonly ICoreClientAPI _capi;

    public CommandRegistry(ICoreClientAPI capi) {
        _capi = capi;
    }

    /// <summary>The server's top-level commands, as its packet brought them.</summary>
    public List<CommandEntry> ServerCommands { get; set; } = [];

    public List<CommandEntry> Filter(CommandPickerMode mode, string query) => Rank(TopLevel(mode), query);

    public List<CommandEntry> FilterSubcommands(CommandEntry parent, string query) => Rank(parent.SubCmd, query);

    /// <summary>
    /// Follows the names from the top level down, each a whole name in any case. For ["land", "claim"] it
    /// returns land's subcommand claim; a name that is not there gives null.
    /// </summary>
    public CommandEntry? ResolveParent(CommandPickerMode mode, IEnumerable<string> names) {
        CommandEntry? entry = null;
        var level = TopLevel(mode);
        foreach (var name in names) {
            entry = level.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (entry == null) {
                return null;
            }
            level = entry.SubCmd;
        }
        return entry;
    }

    private List<CommandEntry> TopLevel(CommandPickerMode mode) =>
        mode == CommandPickerMode.Server ? ServerCommands : CommandEntry.FromCommands(_capi.ChatCommands);

    private static List<CommandEntry> Rank(IEnumerable<CommandEntry> commands, string query) =>
        [.. commands
            .Select(c => (command: c, score: FuzzySearch.Score(c.Name, query)))
            .Where(x => x.score > 0)
            .OrderByDescending(x => x.score)
            .Select(x => x.command)];
}
