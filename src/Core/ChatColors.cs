/*
 * Gives each sender name a colour from a small fixed palette. The pick uses an FNV-1a hash of the name,
 * so a name keeps its colour from run to run, which string.GetHashCode does not promise.
 */
using OpenTK.Mathematics;

namespace ChatUI.Core;

public static class ChatColors {
    private static readonly Vector4[] Palette = [
        new(0.95f, 0.55f, 0.45f, 1f),
        new(0.55f, 0.8f, 0.45f, 1f),
        new(0.45f, 0.7f, 0.95f, 1f),
        new(0.9f, 0.75f, 0.4f, 1f),
        new(0.75f, 0.55f, 0.9f, 1f),
        new(0.4f, 0.85f, 0.8f, 1f),
        new(0.95f, 0.6f, 0.8f, 1f),
        new(0.7f, 0.8f, 0.55f, 1f),
    ];

    public static Vector4 ForSender(string name) {
        var hash = 2166136261u;
        foreach (var c in name) {
            hash = (hash ^ c) * 16777619u;
        }
        return Palette[hash % (uint)Palette.Length];
    }
}
