// Stand-in for the widget library's text rendering (Gui.Rendering.Text): instead of painting, it lists what
// a tree shows, one line a text, in tree order.
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Gui.Widgets.Scroll;

namespace Gui.Rendering.Text;

public sealed record ShownLine(string Text, Element Element, string? IconFile = null)
{
    public List<(string Text, string Href)> Links { get; init; } = [];
}

public static class TextRenderer
{
    /// <summary>
    /// Each Text, RichText (spans joined), VtmlText (tags stripped), Icon ("[icon FILE]") and TextField ("> "
    /// and its text). A reversed ListView lists its items from the last to the first, as they read top down.
    /// </summary>
    public static List<ShownLine> Render(Element root)
    {
        var lines = new List<ShownLine>();
        Walk(root, lines);
        return lines;
    }

    private static void Walk(Element element, List<ShownLine> lines)
    {
        switch (element.Widget)
        {
            case Widgets.Basic.Text text: lines.Add(new(text.Data, element)); break;
            case RichText rich: lines.Add(new(rich.Span.PlainText, element)); break;
            case VtmlText vtml: lines.Add(new(vtml.PlainText, element) { Links = vtml.Links.ToList() }); break;
            case Icon icon:
                var file = Path.GetFileName(icon.Path);
                lines.Add(new($"[icon {file}]", element, file));
                break;
            case TextField field: lines.Add(new("> " + field.Controller.Text, element)); break;
        }
        var children = element.Widget is ListView { Reverse: true } ? element.Children.Reverse() : element.Children;
        foreach (var child in children) Walk(child, lines);
    }
}
