/*
 * The mod's settings, stored as chatui.json in the game's mod config folder: the chat window's saved
 * layout and the scales of the window and the overlay. Instance is what was read at start, or null until
 * the window first closes and writes one.
 */
namespace ChatUI.Core;

public class ChatUiConfig {
    public static ChatUiConfig? Instance { get; set; }

    public float WindowX { get; set; }
    public float WindowY { get; set; }
    public float WindowWidth { get; set; } = 480;
    public float WindowHeight { get; set; } = 400;
    /// <summary>False until the window has been closed once; until then it opens at its default place.</summary>
    public bool PositionSaved { get; set; }
    public float ChatUiScale { get; set; } = 1f;
    public float OverlayUiScale { get; set; } = 1f;
}
