// Stand-in for the widget library's layout widgets (Gui.Widgets.Layout, Gui.Core.Layout) and rendering
// helpers (Gui.Rendering): plain holders of their arguments. Nothing is measured or painted.
using Gui.Core.Layout;
using Gui.Widgets.Framework;
using OpenTK.Mathematics;

namespace Gui.Core.Layout
{
    public enum MainAxisSize { Min, Max }
    public enum Axis { Horizontal, Vertical }
}

namespace Gui.Rendering
{
    public enum FontWeight { Regular, Bold }

    public static class ColorExtensions
    {
        public static Vector4 WithAlpha(this Vector4 color, float alpha) => new(color.X, color.Y, color.Z, alpha);
    }
}

namespace Gui.Widgets.Layout
{
    public enum MainAxisAlignment { Start, End, Center, SpaceBetween }
    public enum CrossAxisAlignment { Start, End, Center, Stretch }

    public readonly record struct EdgeInsets(float Left, float Top, float Right, float Bottom)
    {
        public static EdgeInsets Only(float left = 0, float top = 0, float right = 0, float bottom = 0) => new(left, top, right, bottom);
        public static EdgeInsets All(float value) => new(value, value, value, value);
        public static EdgeInsets Symmetric(float vertical, float horizontal) => new(horizontal, vertical, horizontal, vertical);
    }

    public readonly struct LayoutConstraints(
        float minWidth = 0, float maxWidth = float.PositiveInfinity, float minHeight = 0, float maxHeight = float.PositiveInfinity)
    {
        public float MinWidth { get; } = minWidth;
        public float MaxWidth { get; } = maxWidth;
        public float MinHeight { get; } = minHeight;
        public float MaxHeight { get; } = maxHeight;
    }

    public class Padding(EdgeInsets padding, Widget? child = null) : SingleChildWidget(child)
    {
        public EdgeInsets Insets { get; } = padding;
    }

    public class Center(Widget? child = null) : SingleChildWidget(child);

    public class Expanded(Widget? child = null, int flex = 1) : SingleChildWidget(child)
    {
        public int Flex { get; } = flex;
    }

    public class SizedBox(float? width = null, float? height = null, Widget? child = null) : SingleChildWidget(child)
    {
        public float? Width { get; } = width;
        public float? Height { get; } = height;
    }

    public class ConstrainedBox(LayoutConstraints constraints, Widget? child = null) : SingleChildWidget(child)
    {
        public LayoutConstraints Constraints { get; } = constraints;
    }

    public class Positioned(float? left = null, float? top = null, float? right = null, float? bottom = null, Widget? child = null)
        : SingleChildWidget(child)
    {
        /// <summary>
        /// Unset sides become 0, so a side left null reads the same as one pinned at 0. In Flutter
        /// a null side of Positioned stays unconstrained.
        /// </summary>
        public EdgeInsets Offsets { get; } = new(left ?? 0, top ?? 0, right ?? 0, bottom ?? 0);
    }

    public class Stack(IReadOnlyList<Widget>? children = null) : MultiChildWidget(children);

    public abstract class Flex(
        IReadOnlyList<Widget>? children, MainAxisAlignment mainAxisAlignment, CrossAxisAlignment crossAxisAlignment,
        MainAxisSize mainAxisSize, float spacing) : MultiChildWidget(children)
    {
        public MainAxisAlignment MainAxisAlignment { get; } = mainAxisAlignment;
        public CrossAxisAlignment CrossAxisAlignment { get; } = crossAxisAlignment;
        public MainAxisSize MainAxisSize { get; } = mainAxisSize;
        public float Spacing { get; } = spacing;
    }

    public class Row(
        IReadOnlyList<Widget>? children = null, MainAxisAlignment mainAxisAlignment = MainAxisAlignment.Start,
        CrossAxisAlignment crossAxisAlignment = CrossAxisAlignment.Center, MainAxisSize mainAxisSize = MainAxisSize.Max,
        float spacing = 0) : Flex(children, mainAxisAlignment, crossAxisAlignment, mainAxisSize, spacing);

    public class Column(
        IReadOnlyList<Widget>? children = null, MainAxisAlignment mainAxisAlignment = MainAxisAlignment.Start,
        CrossAxisAlignment crossAxisAlignment = CrossAxisAlignment.Center, MainAxisSize mainAxisSize = MainAxisSize.Max,
        float spacing = 0) : Flex(children, mainAxisAlignment, crossAxisAlignment, mainAxisSize, spacing);

    /// <summary>Joins a follower to the target it is placed against.</summary>
    public class LayerLink;

    public class CompositedTransformTarget(LayerLink link, Widget? child = null) : SingleChildWidget(child)
    {
        public LayerLink Link { get; } = link;
    }

    public class CompositedTransformFollower(LayerLink link, Widget? child = null) : SingleChildWidget(child)
    {
        public LayerLink Link { get; } = link;
    }
}
