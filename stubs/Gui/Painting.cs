// Stand-in for the widget library's box widget (Gui.Widgets.Painting): a plain holder; nothing is painted.
using Gui.Widgets.Framework;
using OpenTK.Mathematics;

namespace Gui.Widgets.Painting;

public class BoxStyle
{
    public float? Width { get; init; }
    public float? Height { get; init; }
    public Vector4 Color { get; init; }
    public Vector4 BorderColor { get; init; }
    public float BorderThickness { get; init; }
    public Vector4 CornerRadius { get; init; }
}

public class Container(BoxStyle style, Widget? child = null) : SingleChildWidget(child)
{
    public BoxStyle Style { get; } = style;
}
