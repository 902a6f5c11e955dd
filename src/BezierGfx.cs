/*
 * Moves a game object along a cubic Bezier curve, one step per Main call. It can wait first for a
 * start delay, and it holds at the destination for an end delay before turning inactive.
 */
using UnityEngine;

public class BezierGfx: Gfx
{
    public int startCount, endCount;
    public float t;
    public Vector3 start;
    public Vector3 dest;
    public Vector3 startAnchor;
    public Vector3 destAnchor;
    public float speed;

    public BezierGfx(Vector3 start, Vector3 dest, 
        Vector3 startAnchor, Vector3 destAnchor, float speed,
        GameObject gameObject, int startDelay = 0, int endDelay = 0)
    {
        this.start = start;
        this.dest = dest;
        this.startAnchor = startAnchor;
        this.destAnchor = destAnchor;
        this.speed = speed;
        this.gameObject = gameObject;
        t = 0;
        active = true;
        startCount = startDelay;
        endCount = endDelay;
        gameObject.transform.localPosition = start;
    }

    public override void Main()
    {
        if (startCount > 0)
            startCount--;
        else
        {
            // With speed 0.25, t goes 0.25, 0.5, 0.75 and 1.0, and the fifth moving step exceeds 1
            // and is clamped. The end delay is then counted down one step at a time before active
            // is cleared.
            t += speed;
            if (t > 1)
            {
                t = 1;
                if (endCount > 0)
                    endCount--;
                else
                    active = false;
            }

            pos = CalculateBezierPoint(start, startAnchor, destAnchor, dest, t);
            
            // The position is floored to whole units, and the object's current z is kept.
            objPos.x = Mathf.Floor(pos.x);
            objPos.y = Mathf.Floor(pos.y);
            objPos.z = gameObject.transform.localPosition.z;

            gameObject.transform.localPosition = objPos;
        }
    }

    /// <summary>
    /// Bernstein form of a cubic Bezier: t = 0 gives p0 and t = 1 gives p3, while p1 and p2 pull
    /// the curve toward themselves without being reached.
    /// </summary>
    public static Vector3 CalculateBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0;
        p += 3 * uu * t * p1;
        p += 3 * u * tt * p2;
        p += ttt * p3;

        return p;
    }
}
