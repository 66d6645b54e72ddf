/*
 * Covers using the bottle: the sniff sound, the held-item animation flag, the timed dose, what
 * cancels a sniff, a second press mid-sniff, and the F9 and F10 test keys. Each test takes the
 * held PoppersItem that Host.NewRound returns and acts on it or on the keyboard. It then steps
 * FrameRunner and judges the outcome by counting HUD shakes, since each dose adds exactly one.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LethalPoppers.Tests;

public class SniffTests
{
    /// <summary>
    /// Hash of the body animator's bool for the item-use animation, which must be set during a
    /// sniff and cleared after it.
    /// </summary>
    private static readonly int UseTZPItem = Animator.StringToHash("useTZPItem");

    private static PlayerControllerB Player => StandInGame.Player;

    [Fact]
    public void Sniff_PlaysTheSoundAnimatesAndGivesOneDoseAtPointSeven()
    {
        var bottle = Host.NewRound();
        bottle.UseItemOnClient();

        var clip = SniffSound.Clip!;
        // The same sniff clip is played on the bottle as a one-shot and sent to the walkie-talkie.
        Assert.Same(clip, bottle.GetComponent<AudioSource>().lastOneShot);
        Assert.Same(clip, WalkieTalkie.lastTransmitted);
        var samples = new float[clip.samples];
        clip.GetData(samples, 0);
        // The clip is between 0.1 and 0.7 s long and its peak sample is between 0.05 and 1, so it
        // is neither silent nor over full scale.
        Assert.InRange(clip.length, 0.1f, 0.7f);
        Assert.InRange(samples.Max(Math.Abs), 0.05f, 1f);
        Assert.True(Player.activatingItem);
        Assert.True(Player.playerBodyAnimator.GetBool(UseTZPItem));
        // No dose at 0.65 s and one dose at 0.75 s places the dose at 0.7 s.
        FrameRunner.Run(0.65f);
        Assert.Empty(HUDManager.Instance.shakes);
        FrameRunner.Run(0.1f);
        Assert.Single(HUDManager.Instance.shakes);
        // By 1.15 s the use has ended, the animation flag is cleared, and there is still only one
        // dose.
        FrameRunner.Run(0.4f);
        Assert.False(Player.activatingItem);
        Assert.False(Player.playerBodyAnimator.GetBool(UseTZPItem));
        Assert.Single(HUDManager.Instance.shakes);
    }

    [Fact]
    public void Sniff_IsCancelledByPocketingDroppingDeathOrAChangeOfHands()
    {
        var other = new GameObject("Other player").AddComponent<PlayerControllerB>();
        var cancels = new Action<PoppersItem>[]
        {
            bottle => bottle.PocketItem(),
            bottle => bottle.DiscardItem(),
            bottle => Player.isPlayerDead = true,
            bottle => bottle.playerHeldBy = other,
        };
        // Each cancel happens 0.3 s in, before the 0.7 s dose, and a full second afterwards there
        // must be no dose and no animation.
        foreach (var cancel in cancels)
        {
            var bottle = Host.NewRound();
            bottle.UseItemOnClient();
            FrameRunner.Run(0.3f);
            cancel(bottle);
            FrameRunner.Run(1f);
            Assert.False(Player.activatingItem);
            Assert.False(Player.playerBodyAnimator.GetBool(UseTZPItem));
            Assert.Empty(HUDManager.Instance.shakes);
        }
    }

    [Fact]
    public void Sniff_PressedAgainMidSniffRestartsAndStillGivesOneDose()
    {
        var bottle = Host.NewRound();
        bottle.UseItemOnClient();
        FrameRunner.Run(0.5f);
        // A second press, as the synced use delivers it; the cooldown keeps UseItemOnClient from it.
        bottle.ItemActivate(true);
        // The restart at 0.5 s moves the dose to 1.2 s, so there is none at 1.0 s, one at 1.3 s,
        // and still one after another second.
        FrameRunner.Run(0.5f);
        Assert.Empty(HUDManager.Instance.shakes);
        FrameRunner.Run(0.3f);
        Assert.Single(HUDManager.Instance.shakes);
        FrameRunner.Run(1f);
        Assert.Single(HUDManager.Instance.shakes);
    }

    [Fact]
    public void TestKeys_F9SniffsAndF10DropsASpawnedBottleInFrontOfTheHost()
    {
        Host.NewRound();
        Plugin.EnableTestHotkey.Value = true;
        try
        {
            Keyboard.current.f9Key.Press();
            FrameRunner.Step();
            // F9 gives its dose on the very next frame, without the 0.7 s sniff delay.
            Assert.Single(HUDManager.Instance.shakes);

            var before = Resources.FindObjectsOfTypeAll<PoppersItem>();
            Keyboard.current.f10Key.Press();
            var log = Host.Capture(() => FrameRunner.Run(2 * FrameRunner.FrameTime));
            var dropped = Resources.FindObjectsOfTypeAll<PoppersItem>().Except(before).Single();

            Assert.True(dropped.GetComponent<NetworkObject>().IsSpawned);
            Assert.InRange(dropped.scrapValue, PoppersRegistry.Item.minValue, PoppersRegistry.Item.maxValue);
            // The bottle lands one unit forward and one unit up from the player. The logged
            // position shows the player at the origin.
            Assert.Equal(Player.transform.position + Vector3.forward + Vector3.up, dropped.transform.position);
            Assert.Contains("A Poppers bottle spawned at (0.00, 1.00, 1.00)", log);
            // Destroyed so that later counts of PoppersItem objects are not thrown off by this
            // bottle.
            UnityEngine.Object.Destroy(dropped.gameObject);
        }
        finally
        {
            Plugin.EnableTestHotkey.Value = false;
        }
    }

    [Fact]
    public void TestKeys_DoNothingWhenOffAndF10DoesNothingOnAClient()
    {
        Host.NewRound();
        // With the hotkey entry off, F9 gives no dose.
        Keyboard.current.f9Key.Press();
        FrameRunner.Step();
        Assert.Empty(HUDManager.Instance.shakes);

        Plugin.EnableTestHotkey.Value = true;
        // As a non-host, F10 only logs that it is host only and spawns nothing.
        NetworkManager.Singleton.IsHost = false;
        try
        {
            var before = Resources.FindObjectsOfTypeAll<PoppersItem>().Length;
            Keyboard.current.f10Key.Press();
            var log = Host.Capture(FrameRunner.Step);
            Assert.Contains("F10 is host only", log);
            Assert.Equal(before, Resources.FindObjectsOfTypeAll<PoppersItem>().Length);
        }
        finally
        {
            Plugin.EnableTestHotkey.Value = false;
        }
    }
}
