// Gfx subclass for easing.  ex:  coin collection fx

using UnityEngine;

public class EaseGfx : Gfx
{
  /// <summary>
  /// Robert Penner style signature: time, begin, change and duration. It returns the value at time
  /// t.
  /// </summary>
  public delegate double Ease(double t, double b, double c, double d);

  public Vector3 start;
  public Vector3 dest;
  public float t;  // time, in frames
  public float steps;  // total time, in frames
  public Ease ease;


  public EaseGfx() { }


  public EaseGfx(Vector3 dest, Ease ease, int frames)
  {
    SetMove(dest, ease, frames);
  }


  public EaseGfx(GameObject gameObject, Vector3 dest, Ease ease, int frames)
  {
    this.gameObject = gameObject;
    SetMove(dest, ease, frames);
    active = true;
  }


  public void SetMove(Vector3 dest, Ease ease, int frames)
  {
    this.dest = dest;
    // The start position is read from the transform; with no gameObject yet, as from the
    // three-argument constructor, it is pos.
    start = gameObject != null ? gameObject.transform.localPosition : pos;
    pos = start;
    this.ease = ease;
    steps = frames;
    this.t = 0;
  }


  public override void Main()
  {
    if (UpdateMove())
      active = false;
  }


  /// <summary>
  /// Returns true once t reaches steps. Axes with no change are left untouched so the ease cannot
  /// disturb them.
  /// </summary>
  public bool UpdateMove()
  {
    if (t >= steps)
      return true;
    t++;
    if (start.x != dest.x)
      pos.x = (float)ease(t, start.x, dest.x - start.x, steps);
    if (start.y != dest.y)
      pos.y = (float)ease(t, start.y, dest.y - start.y, steps);
    // Positions are rounded to whole units for pixel-aligned sprites, while pos keeps the exact
    // value. z always stays at whatever the transform already has.
    objPos.x = Mathf.Round(pos.x);
    objPos.y = Mathf.Round(pos.y);
    objPos.z = gameObject.transform.localPosition.z;
    gameObject.transform.localPosition = objPos;
    return t >= steps;
  }


  // go to the end of the movement
  public void Finish()
  {
    // Forces the final frame, so the ease is evaluated at t == steps and lands exactly on dest.
    t = steps - 1;
    UpdateMove();
    active = false;
  }
}
