/*
 * One chat command as the command picker lists it: its name, its call syntax (VTML), its description
 * and its subcommands. It is a protobuf-net contract so that the server's commands can travel to the
 * client inside a CommandListPacket.
 */
using ProtoBuf;
using Vintagestory.API.Common;

namespace ChatUI.Core;

[ProtoContract]
public class CommandEntry {
    [ProtoMember(1)] public string Name { get; set; } = "";
    [ProtoMember(2)] public string Syntax { get; set; } = "";
    [ProtoMember(3)] public string Description { get; set; } = "";
    [ProtoMember(4)] public List<CommandEntry> SubCmd { get; set; } = [];

    /// <summary>
    /// Converts the game's chat commands, with their subcommands, on either side. It takes the command
    /// API's list and a command's AllSubcommands alike.
    /// </summary>
    public static List<CommandEntry> FromCommands(IEnumerable<KeyValuePair<string, IChatCommand>> commands) =>
        [.. commands.Select(c => new CommandEntry {
            Name = c.Value.Name,
            Syntax = c.Value.CallSyntax ?? "",
            Description = c.Value.Description ?? "",
            SubCmd = FromCommands(c.Value.AllSubcommands),
        })];
}

/// <summary>The server's top-level commands, sent to each player that joins.</summary>
[ProtoContract]
public class CommandListPacket {
    [ProtoMember(1)] public List<CommandEntry> Commands { get; set; } = [];
}
