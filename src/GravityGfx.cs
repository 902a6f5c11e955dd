// Gfx subclass for throwing particles.   ex:  coin collection fx
using UnityEngine;

/// <summary>
/// Moves a sprite as a falling particle, and its frame updates end on their own once it drops out
/// of view.
/// </summary>
public class GravityGfx : Gfx
{
  public bool killOffScreen;
  public Vector3 gravity;
  public Vector3 speed;
  public Vector3 damping;

  public GravityGfx(SpriteRenderer renderer, Vector3 pos, Vector3 speed, Vector3 damping, Vector3 gravity)
  {
    this.renderer = renderer;
    this.gameObject = renderer.gameObject;
    this.pos = pos;
    this.speed = speed;
    this.gravity = gravity;
    this.damping = damping;
    this.active = true;
    this.killOffScreen = true;
    // objPos is static and shared by every Gfx, so it is reset to fresh values here.
    objPos = new Vector3();   // always start with fresh values.
  }


  /// <summary>
  /// Each call damps speed, adds gravity, then moves pos, in that order. With speed.y 2, damping
  /// 0.9 and gravity -1, speed.y becomes 0.8. The position is floored to whole units, and below y =
  /// -100 active is cleared.
  /// </summary>
  public override void Main()
  {
    speed.x *= damping.x;
    speed.y *= damping.y;
    speed += gravity;
    pos += speed;
    objPos.x = Mathf.Floor(pos.x);
    objPos.y = Mathf.Floor(pos.y);
    objPos.z = gameObject.transform.localPosition.z;
    gameObject.transform.localPosition = objPos;

    if (killOffScreen && objPos.y < -100)  // fell off screen
      active = false;
  }
}
