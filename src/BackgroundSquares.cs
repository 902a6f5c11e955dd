/*
 * Sizes and offsets a tiled sprite of 32-unit squares so it covers the camera view with one square
 * to spare. It reads CamCtrl.SIZE, so CamCtrl.Init must run before Init.
 */
using UnityEngine;

public class BackgroundSquares : MonoBehaviour
{
    public static Vector2 SIZE = new Vector2(32f, 32f);
    public SpriteRenderer spriteRenderer;

    public void Init(Vector2 origin)
    {
        Vector2 size = CamCtrl.SIZE + SIZE;
        size = new Vector2(
            Mathf.Ceil(size.x / SIZE.x) * SIZE.x, 
            Mathf.Ceil(size.y / SIZE.y) * SIZE.y
        );
        spriteRenderer.size = size;
        transform.localPosition = new Vector3(Mathf.Abs(origin.x) % SIZE.x, Mathf.Abs(origin.y) % (SIZE.y/2f));
    }
}
