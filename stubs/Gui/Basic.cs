// Stand-in for the widget library's text and icon widgets (Gui.Widgets.Basic, Gui.Widgets.Spans): plain
// holders; VtmlText strips its markup and keeps its links tappable, Icon fails loudly on a missing asset.
using System.Text.RegularExpressions;
using Gui.Rendering;
using Gui.Widgets.Framework;
using Gui.Widgets.Spans;
using OpenTK.Mathematics;

namespace Gui.Widgets.Spans
{
    public class SpanStyle
    {
        public float FontSize { get; init; }
        public Vector4 Color { get; init; }
    }

    public class TextSpan(string? text = null, SpanStyle? style = null, IReadOnlyList<TextSpan>? children = null)
    {
        public string? Text { get; } = text;
        public SpanStyle? Style { get; } = style;
        public IReadOnlyList<TextSpan> Children { get; } = children ?? [];
        public string PlainText => Text + string.Concat(Children.Select(c => c.PlainText));
    }
}

namespace Gui.Widgets.Basic
{
    public class TextStyle
    {
        public float FontSize { get; init; }
        public Vector4 Color { get; init; }
        public string? FontFamily { get; init; }
        public FontWeight Weight { get; init; }
    }

    public class Text(string data, TextStyle? style = null) : Widget
    {
        public string Data { get; } = data;
        public TextStyle? Style { get; } = style;
    }

    public class RichText(TextSpan text) : Widget
    {
        public TextSpan Span { get; } = text;
    }

    /// <summary>Text in the game's VTML markup; &lt;a href="..."&gt; links call onLinkTap with their href.</summary>
    public partial class VtmlText(string vtml, TextStyle? style = null, Action<string>? onLinkTap = null) : Widget
    {
        public string Vtml { get; } = vtml;
        public TextStyle? Style { get; } = style;
        public Action<string>? OnLinkTap { get; } = onLinkTap;

        public string PlainText => Tag().Replace(Vtml, "");

        public IEnumerable<(string Text, string Href)> Links =>
            Link().Matches(Vtml).Select(m => (Tag().Replace(m.Groups[2].Value, ""), m.Groups[1].Value));

        [GeneratedRegex("<[^>]*>")]
        private static partial Regex Tag();

        [GeneratedRegex("<a\\s+href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline)]
        private static partial Regex Link();
    }

    /// <summary>An icon from a mod's assets, found as assets/DOMAIN/PATH in the game's folder.</summary>
    public class Icon : Widget
    {
        public Icon(string domain, string path, float size = 16, Vector4 color = default)
        {
            var file = System.IO.Path.Combine(AppContext.BaseDirectory, "assets", domain, path);
            if (!File.Exists(file)) throw new FileNotFoundException($"Icon {domain}:{path} not found", file);
            Path = path;
            Size = size;
            Color = color;
        }

        public string Path { get; }
        public float Size { get; }
        public Vector4 Color { get; }
    }
}
