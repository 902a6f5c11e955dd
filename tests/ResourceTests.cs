/*
 * Checks that loading the game's resources fills its sprite lookups and that every named sound can
 * be played and queued. It also drives a number stepper up and down between its bounds. Each test
 * first resets the engine on a new prefs file, because the game keeps its state in statics.
 */
using System.Linq;
using Match3;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>The placeholder art and sound, loaded as the game loads them.</summary>
public class ResourceTests
{
    static readonly string[] Clips =
    {
        "move", "button-down", "poker-fail", "energy", "box-score", "match-spin", "cage-hit", "die-hit", "bomb-hit",
        "nuke-hit", "skull-death", "armour-stamp", "coin-collect", "gem-collect", "skull-collect", "glass-collect",
        "armour-collect", "marker-collect", "block-collect", "poker-collect", "all-special", "bomb-special", "nuke-special"
    };

    [Fact]
    public void LoadResourcesFillsEveryLookupAndFindsEveryClipPlayed()
    {
        Engine.Reset(World.Prefs());
        Lib.LoadResources();
        Assert.Equal("sprites_320", Lib.spriteLookup["glass"].name);
        Assert.Equal("sprites_330", Lib.pieceSpriteLookup["glass"][2].name);
        // Assert.Same checks identity: "block-red" must point to the very same sprite array as
        // "red", not an equal copy.
        Assert.Same(Lib.pieceSpriteLookup["red"], Lib.pieceSpriteLookup["block-red"]);
        Assert.Equal(11, Lib.cardSpriteLookup.Count);
        Assert.Equal("poker-ranks_5", Lib.pokerRankLookup[HandGfx.Rank.PAIR].name);

        SoundManager.Init(new GameObject("sound"));
        foreach (string clip in Clips)
        {
            SoundManager.Play(clip);
            SoundManager.PlaySfx(clip);
        }
        // Each name went through both Play and PlaySfx, yet the queue must hold exactly one entry
        // per name.
        Assert.Equal(Clips.Length, SoundManager.queue.Count);
        // Playing the filled queue must not throw for any of the names.
        SoundManager.PlayQueue();
    }

    [Fact]
    public void ValueStepperShowsDigitsAndStaysBetweenItsBounds()
    {
        Engine.Reset(World.Prefs());
        var stepper = new GameObject("stepper").AddComponent<ValueStepper>();
        stepper.label = new GameObject("label").AddComponent<Image>();
        ValueStepper.InitNumbers();
        int changes = 0;
        stepper.Init("SCORE", 42, 5, 0, 45, key => { Assert.Equal("SCORE", key); changes++; });
        // The value 42 is drawn as two child objects named "digit".
        Assert.Equal(2, stepper.transform.Cast<Transform>().Count(t => t.gameObject.name == "digit"));
        Assert.Same(Resources.LoadAll<Sprite>("Textures/objectives")[0], stepper.label.sprite);
        Assert.Equal("font-small-chunk-8x8_32", stepper.transform.Cast<Transform>().First().GetComponent<Image>().sprite.name);

        // With the arguments 42, 5, 0 and 45, one StepUp lands on 45, not 47, so the value is
        // clamped to the upper bound.
        stepper.StepUp();
        Assert.Equal(45, stepper.value);
        // From 45 in steps of 5, nine StepDowns reach 0; the tenth pushes against the lower bound
        // and the value stays at 0.
        for (int i = 0; i < 10; i++) stepper.StepDown();
        Assert.Equal(0, stepper.value);
        // At 0 only one digit object remains, so the digit children are rebuilt as the number of
        // digits shrinks.
        Assert.Single(stepper.transform.Cast<Transform>(), t => t.gameObject.name == "digit");
        Assert.Equal(12, changes);
    }
}
