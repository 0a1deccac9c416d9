// Stand-in for the game's API (Vintagestory.API.Common): mod systems, the common API, players, chat types
// and chat commands, with the members the mod calls.
namespace Vintagestory.API.Common;

public abstract class ModSystem
{
    public virtual void Start(ICoreAPI api) { }
    public virtual void StartServerSide(Vintagestory.API.Server.ICoreServerAPI api) { }
    public virtual void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api) { }
}

public interface ICoreAPI
{
    IChatCommandApi ChatCommands { get; }
    /// <summary>Reads the mod config file, or answers null when there is none.</summary>
    T LoadModConfig<T>(string filename);
    void StoreModConfig<T>(T jsonSerializeableData, string filename);
}

public enum EnumChatType
{
    CommandSuccess = 0,
    CommandError = 1,
    OwnMessage = 2,
    OthersMessage = 3,
    Notification = 4,
    AllGroups = 5,
    GroupInvite = 6,
    JoinLeave = 7,
    Macro = 8,
}

public interface IPlayer
{
    string PlayerName { get; }
    PlayerGroupMembership[] Groups { get; }
}

public class PlayerGroupMembership
{
    public int GroupUid;
    public string GroupName = "";
}

public interface IChatCommand
{
    string Name { get; }
    string Description { get; }
    string CallSyntax { get; }
    Dictionary<string, IChatCommand> AllSubcommands { get; }
}

public interface IChatCommandApi : IEnumerable<KeyValuePair<string, IChatCommand>> { }

public delegate bool ActionConsumable<T>(T t1);

public delegate void PlayerDelegate(Vintagestory.API.Server.IServerPlayer byPlayer);
