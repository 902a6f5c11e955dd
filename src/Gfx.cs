/*
 * Base for visual objects that share the static level and the scratch vector objPos. Subclasses
 * override Main to advance one frame and clear active when they finish. Kill releases the object
 * according to killMethod.
 */
using UnityEngine;

public class Gfx
{
  public enum KillMethod
  {
    NONE,
    LEVEL_SPRITE_POOL,
    DESTROY_OBJ
  }

  public static Level level;
  public bool active;
  public GameObject gameObject;
  public SpriteRenderer renderer;
  public Vector3 pos;
  public KillMethod killMethod;
  protected static Vector3 objPos = new Vector3();


  public virtual void Main()
  {
  }


  public virtual void Kill(bool pool = true)
  {
    switch (killMethod)
    {
      case KillMethod.LEVEL_SPRITE_POOL: level.DestroySpriteObj(renderer, pool); break;
      case KillMethod.DESTROY_OBJ: GameObject.Destroy(gameObject); break;
    }
  }
}
