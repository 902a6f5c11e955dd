using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a string in sprite glyphs from the small font sheet: one child SpriteRenderer a
/// character, 8 units apart, and a new line 8 units lower at each '\n'.
/// </summary>
public class SpriteText : MonoBehaviour
{
    public const float SPACING = 8f;

    public string text = string.Empty;

    private static Sprite[] font;
    private List<SpriteRenderer> glyphs = new List<SpriteRenderer>();
    private bool visible = true;

    public void SetText(string s)
    {
        text = s;
        UpdateText();
    }

    /// <summary>
    /// Replaces the glyphs of the previous text with those of text; characters with no glyph leave
    /// a gap.
    /// </summary>
    public void UpdateText()
    {
        if (font == null)
        {
            font = Resources.LoadAll<Sprite>("Textures/font-small-chunk-8x8");
        }
        foreach (SpriteRenderer glyph in glyphs)
        {
            Destroy(glyph.gameObject);
        }
        glyphs.Clear();
        Vector3 pos = new Vector3();
        foreach (char c in text)
        {
            if (c == '\n')
            {
                pos.x = 0f;
                pos.y -= SPACING;
                continue;
            }
            int cell = GlyphIndex(c);
            if (cell >= 0)
            {
                GameObject go = new GameObject(c.ToString());
                go.transform.SetParent(transform, false);
                go.transform.localPosition = pos;
                SpriteRenderer glyph = go.AddComponent<SpriteRenderer>();
                glyph.sprite = font[cell];
                glyph.enabled = visible;
                glyphs.Add(glyph);
            }
            pos.x += SPACING;
        }
    }

    /// <summary>
    /// The font cell of a character: letters a to z in either case are cells 0 to 25, '!' is 26
    /// and digits are 28 to 37, as ValueStepper.InitNumbers reads them; -1 for any other.
    /// </summary>
    public static int GlyphIndex(char c)
    {
        char l = char.ToLowerInvariant(c);
        if (l >= 'a' && l <= 'z') return l - 'a';
        if (c == '!') return 26;
        if (c >= '0' && c <= '9') return 28 + (c - '0');
        return -1;
    }

    public void SetVisible(bool value)
    {
        visible = value;
        foreach (SpriteRenderer glyph in glyphs)
        {
            glyph.enabled = value;
        }
    }
}
