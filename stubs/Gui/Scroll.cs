// Stand-in for the widget library's scrolling widgets (Gui.Widgets.Scroll). ListView builds every item; there
// is no layout, so scroll offsets are kept but move nothing on screen.
using Gui.Core.Layout;
using Gui.Widgets.Animations;
using Gui.Widgets.Framework;

namespace Gui.Widgets.Scroll;

public class ScrollController
{
    public float Offset { get; private set; }
    public void JumpTo(float offset) => Offset = offset;
    public void Dispose() { }
}

public static class Scrollable
{
    /// <summary>Scrolls the element into view; without layout every element is already in view.</summary>
    public static void EnsureVisible(Element element, TimeSpan duration, Curve curve) { }
}

public class Scrollbar(ScrollController controller, Widget? child = null) : SingleChildWidget(child)
{
    public ScrollController Controller { get; } = controller;
}

public class SingleChildScrollView(Widget? child = null, ScrollController? controller = null) : SingleChildWidget(child)
{
    public ScrollController? Controller { get; } = controller;
}

/// <summary>A list that builds its items by index; reverse puts index 0 at the bottom.</summary>
public class ListView(
    Func<BuildContext, int, Widget> itemBuilder, int itemCount, float? itemExtent = null, bool reverse = false,
    ScrollController? controller = null, bool applyVerticalDeviceCurvature = false, bool applyVerticalEdgeEffect = false,
    Axis scrollDirection = Axis.Vertical) : Widget
{
    public int ItemCount { get; } = itemCount;
    public bool Reverse { get; } = reverse;
    public ScrollController? Controller { get; } = controller;

    protected internal override IEnumerable<Widget?> BuildChildren(Element element) =>
        Enumerable.Range(0, ItemCount).Select(i => itemBuilder(element, i));
}
