/*
 * Tracks how strong the dizzy effect is over time in static state. AddDose raises the target
 * strength and extends the hold time. Tick runs at most once per frame: it counts hold down, then
 * fades target, eases level up toward target, and passes level to ScreenFx and EarFx. When the
 * local player is missing or dead, or when everything reaches zero, Clear tears both effects down.
 * Any exception disables the effect for the rest of the session.
 */
using UnityEngine;

namespace LethalPoppers;

internal static class Dizziness
{
    /// <summary>
    /// target is the strength aimed at (0–1); level is the strength applied. level rises at most
    /// 1/RampUpSeconds per second but drops straight to target.
    /// </summary>
    private static float target;
    private static float level;
    private static float hold;
    private static float clock;
    /// <summary>
    /// Keeps Tick to one run per frame even if it is called more than once.
    /// </summary>
    private static int lastTickedFrame = -1;
    private static bool disabled;

    internal static void AddDose()
    {
        if (disabled)
        {
            return;
        }

        var duration = Plugin.Duration.Value;
        // With DosePerSniff 0.6, sniffs give 0.6 and then 1.0 (capped).
        target = Mathf.Min(1f, target + Plugin.DosePerSniff.Value);
        // Example with Duration 5 and MaxDuration 15: 3 s left becomes 8, and 12 s left becomes
        // 15. Taking the Max keeps the cap at least Duration.
        hold = Mathf.Min(hold + duration, Mathf.Max(duration, Plugin.MaxDuration.Value));
        if (HUDManager.Instance != null)
        {
            HUDManager.Instance.ShakeCamera(ScreenShakeType.Small);
        }
    }

    internal static void Tick()
    {
        if (disabled || lastTickedFrame == Time.frameCount)
        {
            return;
        }

        lastTickedFrame = Time.frameCount;
        try
        {
            Run(Time.deltaTime);
        }
        catch (System.Exception ex)
        {
            // Nothing shown clears this flag; Reset leaves it set.
            disabled = true;
            Plugin.Log.LogError($"Unexpected error, disabling the dizzy effect for this session: {ex}");
            try
            {
                Clear();
            }
            catch
            {
                // Already in a bad state; don't risk throwing again from teardown.
            }
        }
    }

    private static void Run(float dt)
    {
        var player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (player == null || player.isPlayerDead)
        {
            if (target > 0f || level > 0f)
            {
                Clear();
            }

            return;
        }

        if (target <= 0f && level <= 0f)
        {
            return;
        }

        clock += dt;

        if (hold > 0f)
        {
            hold = Mathf.Max(0f, hold - dt);
        }
        else
        {
            // Target falls at 1/FadeOutSeconds per second, so with the default of 8 a full dose
            // fades in 8 s.
            target = Mathf.Max(0f, target - dt / Plugin.FadeOutSeconds.Value);
        }

        // With RampUpSeconds 1.5 and dt 0.016, level rises by about 0.0107 per frame.
        level = level < target ? Mathf.MoveTowards(level, target, dt / Plugin.RampUpSeconds.Value) : target;

        ScreenFx.Apply(level, clock);
        EarFx.Apply(level, dt);

        if (level <= 0f && target <= 0f)
        {
            Clear();
        }
    }

    internal static void Clear()
    {
        hold = 0f;
        level = 0f;
        target = 0f;
        ScreenFx.Teardown();
        EarFx.Teardown();
    }

    internal static void Reset()
    {
        clock = 0f;
        Clear();
    }
}
