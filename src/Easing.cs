/// <summary>
/// Easing functions for EaseGfx.Ease, after Robert Penner's equations: t is the time, b the begin
/// value, c the change and d the duration; each returns the value at time t.
/// </summary>
public static class Easing
{
    /// <summary>
    /// How far toward b + c the Nope bump goes, as a part of the change.
    /// </summary>
    public const double NOPE_REACH = 0.25;

    public static double Linear(double t, double b, double c, double d)
    {
        return c * t / d + b;
    }

    public static double QuadEaseOut(double t, double b, double c, double d)
    {
        t /= d;
        return -c * t * (t - 2) + b;
    }

    public static double CubicEaseIn(double t, double b, double c, double d)
    {
        t /= d;
        return c * t * t * t + b;
    }

    public static double QuintEaseOut(double t, double b, double c, double d)
    {
        t = t / d - 1;
        return c * (t * t * t * t * t + 1) + b;
    }

    /// <summary>
    /// The bump of a blocked move: it leaves b toward b + c, peaks halfway through, and is back at
    /// b when t reaches d, so the coin ends on its own tile.
    /// </summary>
    public static double Nope(double t, double b, double c, double d)
    {
        double p = t / d;
        return b + c * NOPE_REACH * 4 * p * (1 - p);
    }
}
