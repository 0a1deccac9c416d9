// Stand-in for the game's API (Vintagestory.API.Server): the server API parts the mod calls.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server;

public interface ICoreServerAPI : ICoreAPI
{
    IServerEventAPI Event { get; }
    IServerNetworkAPI Network { get; }
}

public interface IServerEventAPI
{
    event PlayerDelegate PlayerJoin;
}

public interface IServerPlayer : IPlayer { }

public interface IServerNetworkAPI
{
    IServerNetworkChannel RegisterChannel(string channelName);
}

public interface IServerNetworkChannel
{
    IServerNetworkChannel RegisterMessageType<T>();
    void SendPacket<T>(T message, params IServerPlayer[] players);
}
