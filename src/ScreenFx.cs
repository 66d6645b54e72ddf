using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalPoppers;

/// <summary>
/// One global volume of its own, above the game's, carries the four Poppers layers and, when
/// PostProcessing is on, overrides of HDRP's depth of field, chromatic aberration and lens distortion.
/// </summary>
internal static class ScreenFx
{
    private const float Priority = 1000f;

    private static GameObject? host;
    private static PoppersBlur blur = null!;
    private static PoppersShake shake = null!;
    private static PoppersHeadShake headShake = null!;
    private static PoppersVignette vignette = null!;
    private static DepthOfField depthOfField = null!;
    private static ChromaticAberration aberration = null!;
    private static LensDistortion distortion = null!;

    internal static void Apply(float level, float clock)
    {
        // If the object has been destroyed, host compares equal to null and the volume is rebuilt.
        if (host == null)
        {
            CreateVolume();
        }

        // Each strength is clamped to its parameter's range by the parameter itself.
        blur.Strength.Override(level * Plugin.BlurStrength.Value);
        blur.Time.Override(clock);
        shake.Strength.Override(level * Plugin.DoubleVision.Value);
        headShake.Strength.Override(level * Plugin.Sway.Value);
        headShake.Time.Override(clock);
        vignette.Strength.Override(level * Plugin.VignetteStrength.Value);

        var post = Plugin.PostProcessing.Value;
        depthOfField.active = post;
        aberration.active = post;
        distortion.active = post;
        if (!post)
        {
            return;
        }

        // The far blur starts closer and ends sooner as the level rises; the lens wobbles in and out.
        depthOfField.focusMode.Override(DepthOfFieldMode.Manual);
        depthOfField.farFocusStart.Override(Mathf.Lerp(40f, 2f, level));
        depthOfField.farFocusEnd.Override(Mathf.Lerp(80f, 12f, level));
        aberration.intensity.Override(level);
        distortion.intensity.Override(0.25f * level * Mathf.Sin(clock * 1.7f));
    }

    internal static void Teardown()
    {
        // Without the volume, the stack falls back to the game's own values.
        if (host != null)
        {
            Object.Destroy(host);
        }
    }

    private static void CreateVolume()
    {
        host = new GameObject("PoppersScreenFx");
        var volume = host.AddComponent<Volume>();
        volume.isGlobal = true;
        volume.priority = Priority;
        volume.weight = 1f;
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.sharedProfile = profile;
        blur = profile.Add<PoppersBlur>();
        shake = profile.Add<PoppersShake>();
        headShake = profile.Add<PoppersHeadShake>();
        vignette = profile.Add<PoppersVignette>();
        depthOfField = profile.Add<DepthOfField>();
        aberration = profile.Add<ChromaticAberration>();
        distortion = profile.Add<LensDistortion>();
    }
}
