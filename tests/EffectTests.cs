/*
 * Exercises the dizzy effect end to end. Each test starts from Host.NewRound, gives doses through
 * Dizziness.AddDose, advances time with FrameRunner, and reads the results back from the volume
 * stack, the HUD shake list, the two ear audio sources and the sound manager's mixer snapshot. The
 * expected numbers all follow one timeline. The level ramps in, holds until the dose's duration
 * has passed since the dose, and then falls by 0.125 a second until it reaches zero. Plugin config
 * entries are static and shared by every later test, so any test that changes one puts it back in
 * a finally block.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace LethalPoppers.Tests;

public class EffectTests
{
    /// <summary>
    /// Every blur assertion reads the current strength of the PoppersBlur override in the stack
    /// that Host exposes, so it sees the value after the config scale and the clamp.
    /// </summary>
    private static float Blur => Host.Stack<PoppersBlur>().Strength.value;

    /// <summary>
    /// In these tests 0 is the snapshot of an unaffected player and 1 is the muffled one that the
    /// effect switches to.
    /// </summary>
    private static int Snapshot => SoundManager.Instance.currentMixerSnapshotID;

    /// <summary>
    /// Finds the two looping sources by object name and clip name, and looks at inactive objects
    /// too, so a stopped source is still found.
    /// </summary>
    private static (AudioSource Ghost, AudioSource Ears) Ringing()
    {
        // Single throws unless there is exactly one source per clip, so a duplicate left over from
        // an earlier round fails the test.
        var sources = Resources.FindObjectsOfTypeAll<AudioSource>().Where(source => source.gameObject.name == "PoppersEarFx").ToArray();
        return (sources.Single(source => source.clip.name == "GhostGirlLoop"), sources.Single(source => source.clip.name == "EarsRinging"));
    }

    [Fact]
    public void Dizziness_RampsUpHoldsForDurationAndFadesOut()
    {
        Host.NewRound();
        Dizziness.AddDose();
        // A dose queues exactly one small screen shake at once, and later tests count doses by
        // counting these shakes.
        Assert.Equal(new[] { ScreenShakeType.Small }, HUDManager.Instance.shakes);
        // One dose of 0.6 ramps in over 0.9 s, holds for 5 s, then fades by 1/8 a second.
        FrameRunner.Run(0.45f);
        // At 0.45 s the ramp is half done: 0.6 × 0.45 / 0.9 = 0.3.
        Assert.Equal(0.3f, Blur, 2);
        FrameRunner.Run(4.5f);
        // At 4.95 s the dose is still inside its 5 s hold, so the level is the full 0.6.
        Assert.Equal(0.6f, Blur, 3);
        FrameRunner.Run(2.55f);
        // At 7.5 s the fade has run for 2.5 s: 0.6 − 2.5 × 0.125 = 0.2875, inside the range.
        Assert.InRange(Blur, 0.27f, 0.3f);
        FrameRunner.Run(2.4f);
        // The fade reaches zero at 5 + 0.6 / 0.125 = 9.8 s, and this check runs at 9.9 s, so the
        // level is clamped to exactly 0.
        Assert.Equal(0f, Blur);
    }

    [Fact]
    public void Doses_StackStrengthUpToOneAndHoldUpToMaxDuration()
    {
        Host.NewRound();
        // Saved so the finally block can restore the shared entry even if an assertion fails.
        var blurStrength = Plugin.BlurStrength.Value;
        Plugin.BlurStrength.Value = 0.5f;
        try
        {
            for (var dose = 0; dose < 4; dose++)
            {
                Dizziness.AddDose();
            }
            // Strength stops at 1, not 2.4, and hold at 15 s, not 20.
            FrameRunner.Run(14.9f);
            // The level is capped at 1, and BlurStrength 0.5 scales it, so the blur shows 0.5
            // throughout the hold.
            Assert.Equal(0.5f, Blur, 3);
            FrameRunner.Run(1.1f);
            // At 16 s the fade has run for 1 s past the 15 s cap: (1 − 0.125) × 0.5 = 0.4375.
            Assert.InRange(Blur, 0.4f, 0.48f);
            Assert.Equal(4, HUDManager.Instance.shakes.Count);
        }
        finally
        {
            Plugin.BlurStrength.Value = blurStrength;
        }
    }

    [Fact]
    public void Dizziness_ClearsOnDeath()
    {
        Host.NewRound();
        Dizziness.AddDose();
        FrameRunner.Run(1f);
        StandInGame.Player.isPlayerDead = true;
        FrameRunner.Step();
        // The player is revived and another frame is run, so the check proves the effect was
        // cleared and not just paused while the player was dead.
        StandInGame.Player.isPlayerDead = false;
        FrameRunner.Step();

        Assert.Equal(0f, Blur);
        Assert.False(Ringing().Ghost.isPlaying);
        Assert.Equal(0, Snapshot);
    }

    [Fact]
    public void Dizziness_ShutsOffForTheSessionAfterAnUnexpectedError()
    {
        Host.NewRound();
        var ringingVolume = Plugin.RingingVolume;
        // Without its config entry, the ears throw on the first frame of the effect.
        Plugin.RingingVolume = null!;
        try
        {
            Dizziness.AddDose();
            // Only the single failing frame is captured, and its log must contain the notice that
            // the effect is being disabled.
            var log = Host.Capture(FrameRunner.Step);
            // The entry is restored before the second dose, so any blur or shake after this point
            // could only come from an effect that was not shut off.
            Plugin.RingingVolume = ringingVolume;
            Dizziness.AddDose();
            FrameRunner.Run(1f);

            Assert.Contains("disabling the dizzy effect for this session", log);
            Assert.Equal(0f, Blur);
            // The one shake is from the first dose, which shows that AddDose is ignored once the
            // effect is disabled.
            Assert.Single(HUDManager.Instance.shakes);
        }
        finally
        {
            Plugin.RingingVolume = ringingVolume;
            // The private static flag is cleared by reflection, because otherwise it would keep
            // the effect off for every later test in the same process.
            typeof(Dizziness).GetField("disabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, false);
        }
    }

    [Fact]
    public void ScreenFx_DrivesTheLayersAndHdrpOverridesThenTearsDown()
    {
        Host.NewRound();
        // BlurStrength 3 would give 3 × 0.6 = 1.8, so the blur check below shows the clamp at 1.
        // Sway 0.5 halves the head shake: 0.6 × 0.5 = 0.3.
        Plugin.BlurStrength.Value = 3f;
        Plugin.Sway.Value = 0.5f;
        try
        {
            Dizziness.AddDose();
            FrameRunner.Run(1f);
            Assert.Equal(1f, Blur);
            Assert.Equal(1f, Host.Stack<PoppersBlur>().Time.value, 2);
            Assert.Equal(0.6f, Host.Stack<PoppersShake>().Strength.value, 3);
            Assert.Equal(0.3f, Host.Stack<PoppersHeadShake>().Strength.value, 3);
            Assert.Equal(0.6f, Host.Stack<PoppersVignette>().Strength.value, 3);
            Assert.Equal(DepthOfFieldMode.Manual, Host.Stack<DepthOfField>().focusMode.value);
            Assert.Equal(0.6f, Host.Stack<ChromaticAberration>().intensity.value, 3);
            Assert.NotEqual(0f, Host.Stack<LensDistortion>().intensity.value);

            // Switching the entry off mid-effect must reset depth of field and chromatic
            // aberration on the very next frame.
            Plugin.PostProcessing.Value = false;
            FrameRunner.Step();
            Assert.Equal(DepthOfFieldMode.Off, Host.Stack<DepthOfField>().focusMode.value);
            Assert.Equal(0f, Host.Stack<ChromaticAberration>().intensity.value);

            // By 16 s the effect has ended, the shake is back at 0, and the PoppersScreenFx volume
            // object has been destroyed.
            FrameRunner.Run(15f);
            Assert.Equal(0f, Host.Stack<PoppersShake>().Strength.value);
            Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<Volume>(), volume => volume.gameObject.name == "PoppersScreenFx");
        }
        finally
        {
            Plugin.BlurStrength.Value = 1f;
            Plugin.Sway.Value = 1f;
            Plugin.PostProcessing.Value = true;
        }
    }

    [Fact]
    public void Passes_TakeTheDofSlotInOrderAndRenderFromTheVolumeStack()
    {
        Host.NewRound();
        // A projection with unequal x and y scales means a reprojection built without the
        // projection matrix would not match the expected one.
        StandInGame.Camera.projectionMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1.5f, 2f, 1f));
        FrameRunner.Step();
        // Idle, both passes are inactive, and the game's DOF pass is no longer in its slot.
        Assert.Empty(RenderStep.lastFrame.draws);

        Dizziness.AddDose();
        FrameRunner.Run(1f);
        var draws = RenderStep.lastFrame.draws;
        // The blur, shake and vignette pass draws before the head shake pass, and both take their
        // shader values from the volume stack.
        Assert.Equal(new[] { "Lethal Poppers post process", "Lethal Poppers head shake" }, draws.Select(draw => draw.Pass));
        Assert.Equal(Blur, (float)draws[0].Values["_BlurStrength"]);
        Assert.Equal(Host.Stack<PoppersBlur>().Time.value, (float)draws[0].Values["_BlurTime"]);
        Assert.Equal(Host.Stack<PoppersShake>().Strength.value, (float)draws[0].Values["_ShakeStrength"]);
        Assert.Equal(Host.Stack<PoppersVignette>().Strength.value, (float)draws[0].Values["_VignetteStrength"]);

        // The angles are in radians. x and y must each be nonzero and no larger than MaximumAngle
        // times the head shake strength, and z is always 0.
        var angles = (Vector4)draws[1].Values["_ShakeAngles"];
        var limit = PoppersHeadShake.MaximumAngle * Host.Stack<PoppersHeadShake>().Strength.value;
        Assert.InRange(System.Math.Abs(angles.x), 1e-4f, limit);
        Assert.InRange(System.Math.Abs(angles.y), 1e-4f, limit);
        Assert.Equal(0f, angles.z);
        var projection = StandInGame.Camera.projectionMatrix;
        // x becomes a rotation about the x axis and y a rotation about the z axis, both converted
        // to degrees for Quaternion.Euler.
        var rotation = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(angles.x * Mathf.Rad2Deg, 0f, angles.y * Mathf.Rad2Deg), Vector3.one);
        // P · R · P⁻¹ undoes the projection, rotates in view space and then projects again.
        var expected = projection * rotation * projection.inverse;
        var reprojection = (Matrix4x4)draws[1].Values["_ReprojectionMatrix"];
        for (var cell = 0; cell < 16; cell++)
        {
            // cell / 4 is the row and cell % 4 the column, so the loop compares all 16 entries to
            // 5 decimal places.
            Assert.Equal(expected[cell / 4, cell % 4], reprojection[cell / 4, cell % 4], 5);
        }
    }

    [Fact]
    public void Ears_RingAndMuffleWhileDizzyAndAllIsReleasedAtTheEnd()
    {
        Host.NewRound();
        Dizziness.AddDose();
        // At 4.5 s the dose is in its hold at level 0.6.
        FrameRunner.Run(4.5f);
        var (ghost, ears) = Ringing();
        Assert.True(ghost.isPlaying);
        // RingingVolume 0.8 at level 0.6.
        Assert.Equal(0.48f, ghost.volume, 2);
        // Under the mode the config starts with, only the ghost loop plays.
        Assert.False(ears.isPlaying);
        Assert.Equal(1, Snapshot);

        // At 12.5 s the fade ended long before, so the loop is stopped, its volume is zeroed and
        // the snapshot is back to 0.
        FrameRunner.Run(8f);
        Assert.False(ghost.isPlaying);
        Assert.Equal(0f, ghost.volume);
        Assert.Equal(0, Snapshot);
    }

    [Fact]
    public void Muffle_SwitchesOnAbovePointFifteenOffBelowPointZeroFiveAndNotDuringEarRinging()
    {
        Host.NewRound();
        Dizziness.AddDose();
        // At 0.2 s the level is 0.6 × 0.2 / 0.9 ≈ 0.133, which is under the 0.15 switch-on mark.
        FrameRunner.Run(0.2f);
        Assert.Equal(0, Snapshot);
        FrameRunner.Run(0.05f);
        // At 0.25 s the level is ≈ 0.167, which is above 0.15, so the muffle engages.
        Assert.Equal(1, Snapshot);
        // Fading from 0.6 after 5 s: level 0.1 at 9 s, 0.0375 at 9.5 s.
        FrameRunner.Run(8.75f);
        // A level of 0.1 is below 0.15 but above 0.05, so the muffle stays on.
        Assert.Equal(1, Snapshot);
        FrameRunner.Run(0.5f);
        Assert.Equal(0, Snapshot);

        Host.NewRound();
        // A positive ring timer from the game keeps the muffle off even at full level, and it
        // engages on the first frame after the timer is cleared.
        SoundManager.Instance.earsRingingTimer = 3f;
        Dizziness.AddDose();
        FrameRunner.Run(1f);
        Assert.Equal(0, Snapshot);
        SoundManager.Instance.earsRingingTimer = 0f;
        FrameRunner.Step();
        Assert.Equal(1, Snapshot);
    }

    [Fact]
    public void SnapshotZero_IsRedirectedOnlyWhileMuffledAndAlive()
    {
        Host.NewRound();
        var sound = SoundManager.Instance;
        // With no effect running, a request for snapshot 0 passes through unchanged.
        sound.SetDiageticMixerSnapshot(2);
        sound.SetDiageticMixerSnapshot(0);
        Assert.Equal(0, Snapshot);

        Dizziness.AddDose();
        FrameRunner.Run(1f);
        // While the player is muffled, a request for 0 is turned into 1, but a request for another
        // snapshot such as 2 is left alone.
        sound.SetDiageticMixerSnapshot(0);
        Assert.Equal(1, Snapshot);
        sound.SetDiageticMixerSnapshot(2);
        Assert.Equal(2, Snapshot);
        // A dead player's request for 0 is never redirected.
        StandInGame.Player.isPlayerDead = true;
        sound.SetDiageticMixerSnapshot(0);
        Assert.Equal(0, Snapshot);
    }

    [Fact]
    public void RingingSound_ChoosesTheSourcesByMode()
    {
        // Each case lists the mode, whether the ghost loop should play and whether the ears clip
        // should play.
        var cases = new[]
        {
            (RingingSoundMode.GhostGirl, true, false),
            (RingingSoundMode.EarsRinging, false, true),
            (RingingSoundMode.Both, true, true),
        };
        try
        {
            foreach (var (mode, ghost, ears) in cases)
            {
                Host.NewRound();
                Plugin.RingingSound.Value = mode;
                Dizziness.AddDose();
                FrameRunner.Run(1f);
                Assert.Equal((ghost, ears), (Ringing().Ghost.isPlaying, Ringing().Ears.isPlaying));
            }
        }
        finally
        {
            // The entry is set back to GhostGirl, which is the mode the other tests expect.
            Plugin.RingingSound.Value = RingingSoundMode.GhostGirl;
        }
    }
}
