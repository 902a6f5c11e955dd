/*
 * Holds static screen measurements in world units, taken from an orthographic camera, for other
 * classes such as the background to read after Init.
 */
using UnityEngine;
using System.Collections.Generic;

public class CamCtrl
{
    public static float WIDTH, HEIGHT;
    public static Vector2 SIZE;
    public static float HALF_WIDTH, HALF_HEIGHT;
    public static Vector2 ROOT_SIZE = new Vector2(100, 240);
    public static Vector2 BOARD_SIZE = new Vector2(112, 112);   

    public static float pixelRatio;
    public static Dictionary<Corner, Vector2> corners;
    public enum Corner
    {
        TR,
        TL,
        BR,
        BL
    }

    public enum Edge
    {
        T,
        R,
        B,
        L
    }

    public CamCtrl()
    {

    }

    public static void Init(Camera cam)
    {
        SetCameraOrthographic(cam);
        // Each corner lies orthographicSize units up or down and orthographicSize times the aspect
        // ratio left or right of centre. With size 120 on a 1080x1920 screen, the corners sit at
        // ±67.5 and ±120, giving WIDTH 135 and HEIGHT 240.
        Dictionary<Corner, Vector2> cs = new Dictionary<Corner, Vector2>
        {
            { Corner.TR, new Vector2(cam.orthographicSize * Screen.width / Screen.height, cam.orthographicSize) },    // top right
            { Corner.TL, new Vector2(-cam.orthographicSize * Screen.width / Screen.height, cam.orthographicSize) },   // top left
            { Corner.BR, new Vector2(cam.orthographicSize * Screen.width / Screen.height, -cam.orthographicSize) },   // bottom right
            { Corner.BL, new Vector2(-cam.orthographicSize * Screen.width / Screen.height, -cam.orthographicSize) }   // bottom left
        };

        corners = cs;
        WIDTH = (corners[Corner.TR] - corners[Corner.TL]).x;
        HEIGHT = (corners[Corner.TR] - corners[Corner.BR]).y;
        HALF_WIDTH = WIDTH * 0.5f;
        HALF_HEIGHT = HEIGHT * 0.5f;

        SIZE = new Vector2(WIDTH, HEIGHT);
        Debug.Log("set camera size: " + SIZE);
    }

    public static void SetCameraOrthographic(Camera cam)
    {
    }
}
