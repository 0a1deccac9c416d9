// The stand-in game's start: plays the script on standard input; the first argument is the data folder.
using StandIn;

new StandInGame(args.Length > 0 ? args[0] : "data", Console.Out).Run(Console.In);
