// Stand-in for the widget library (Gui.Widgets.Animations): tickers driven by the game's frames, an
// animation controller that moves its value from 0 to 1 over its duration, and the animated wrappers as
// plain holders. Curves are linear: nothing here is painted.
using Gui.Widgets.Framework;
using OpenTK.Mathematics;

namespace Gui.Widgets.Animations;

public sealed class Ticker
{
    private readonly Action<TimeSpan> _onTick;
    private readonly TickerProvider _provider;

    internal Ticker(Action<TimeSpan> onTick, TickerProvider provider)
    {
        _onTick = onTick;
        _provider = provider;
    }

    public bool IsTicking { get; private set; }
    public void Start() => IsTicking = true;
    public void Stop() => IsTicking = false;

    public void Dispose()
    {
        Stop();
        _provider.Tickers.Remove(this);
    }

    internal void Tick(TimeSpan elapsed)
    {
        if (IsTicking) _onTick(elapsed);
    }
}

public sealed class TickerProvider
{
    internal readonly List<Ticker> Tickers = [];

    public Ticker CreateTicker(Action<TimeSpan> onTick)
    {
        var ticker = new Ticker(onTick, this);
        Tickers.Add(ticker);
        return ticker;
    }

    /// <summary>One frame: each ticking ticker gets the time since the last frame.</summary>
    public void Tick(TimeSpan elapsed)
    {
        foreach (var ticker in Tickers.ToList()) ticker.Tick(elapsed);
    }
}

public sealed class Curve
{
    public double Transform(double t) => t;
}

public static class Curves
{
    public static readonly Curve EaseOut = new();
    public static readonly Curve EaseOutCubic = new();
    public static readonly Curve EaseInOut = new();
}

public sealed class AnimationController
{
    private readonly TimeSpan _duration;
    private readonly Ticker _ticker;

    public AnimationController(TimeSpan duration, TickerProvider vsync)
    {
        _duration = duration;
        _ticker = vsync.CreateTicker(OnTick);
    }

    public double Value { get; private set; }
    public event Action<double>? OnValueChanged;

    public void Forward() => _ticker.Start();

    public void Reset()
    {
        _ticker.Stop();
        Value = 0;
    }

    public void Dispose() => _ticker.Dispose();

    private void OnTick(TimeSpan elapsed)
    {
        Value = Math.Min(1, Value + elapsed / _duration);
        if (Value >= 1) _ticker.Stop();
        OnValueChanged?.Invoke(Value);
    }
}

public sealed class CurvedAnimation(AnimationController parent, Curve curve)
{
    public double Value => curve.Transform(parent.Value);
}

public class Opacity(float opacity, Widget? child = null, Key? key = null) : SingleChildWidget(child, key)
{
    public float Value { get; } = opacity;
}

public class AnimatedOpacity(float opacity, TimeSpan duration, Curve curve, Widget? child = null) : SingleChildWidget(child)
{
    public float Opacity { get; } = opacity;
}

public class AnimatedSlide(Vector2 offset, TimeSpan duration, Curve curve, Widget? child = null) : SingleChildWidget(child)
{
    public Vector2 Offset { get; } = offset;
}

public class AnimatedSize(TimeSpan duration, Curve curve, Widget? child = null) : SingleChildWidget(child);
