// Stand-in for the game's API (Vintagestory.API.Config): chat group constants, GUI scale and translations.
using System.Globalization;
using System.Text.Json;

namespace Vintagestory.API.Config;

public class GlobalConstants
{
    public static int GeneralChatGroup = 0;
    public static int ServerInfoChatGroup = -1;
    public static int AllChatGroups = -3;
}

public static class RuntimeEnv
{
    public static float GUIScale = 1f;
}

public static class Lang
{
    private static Dictionary<string, string>? _entries;

    /// <summary>
    /// Looks the key up in the en.json lang files of the loaded mods' assets ("domain:key"; no domain
    /// means "game"), formats the arguments into it, and answers the key itself when it is missing.
    /// </summary>
    public static string Get(string key, params object[] args)
    {
        var fullKey = key.Contains(':') ? key : "game:" + key;
        if (!(_entries ??= Load()).TryGetValue(fullKey, out var value)) return key;
        return args.Length == 0 ? value : string.Format(CultureInfo.InvariantCulture, value, args);
    }

    private static Dictionary<string, string> Load()
    {
        var entries = new Dictionary<string, string>();
        var assets = Path.Combine(AppContext.BaseDirectory, "assets");
        if (!Directory.Exists(assets)) return entries;
        foreach (var domainDir in Directory.GetDirectories(assets))
        {
            var file = Path.Combine(domainDir, "lang", "en.json");
            if (!File.Exists(file)) continue;
            var domain = Path.GetFileName(domainDir);
            foreach (var (k, v) in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!)
                entries[domain + ":" + k] = v;
        }
        return entries;
    }
}
