using System;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalPoppers
{
    /// <summary>
    /// A dry, wobbling blur that shakes with the camera, for the local player only.
    /// </summary>
    [Serializable, VolumeComponentMenu("Lethal Poppers/Poppers Blur")]
    public sealed class PoppersBlur : VolumeComponent, IPostProcessComponent
    {
        /// <summary>
        /// The strength is clamped to 0..1. At or below 0.001, IsActive reports false so the pass
        /// can be skipped.
        /// </summary>
        public ClampedFloatParameter Strength = new ClampedFloatParameter(0f, 0f, 1f);
        /// <summary>
        /// Seconds since the scene started.
        /// </summary>
        public FloatParameter Time = new FloatParameter(0f);

        public bool IsActive()
        {
            return Strength.value > 0.001f;
        }

        public bool IsTileCompatible()
        {
            return false;
        }
    }

    /// <summary>
    /// The strength is entirely mask based: zero shows the picture untouched, one shows it fully shaken.
    /// </summary>
    [Serializable, VolumeComponentMenu("Lethal Poppers/Poppers Shake")]
    public sealed class PoppersShake : VolumeComponent, IPostProcessComponent
    {
        public ClampedFloatParameter Strength = new ClampedFloatParameter(0f, 0f, 1f);

        public bool IsActive()
        {
            return Strength.value > 0.001f;
        }

        public bool IsTileCompatible()
        {
            return false;
        }
    }

    [Serializable, VolumeComponentMenu("Lethal Poppers/Poppers Vignette")]
    public sealed class PoppersVignette : VolumeComponent, IPostProcessComponent
    {
        public ClampedFloatParameter Strength = new ClampedFloatParameter(0f, 0f, 1f);

        public bool IsActive()
        {
            return Strength.value > 0.001f;
        }

        public bool IsTileCompatible()
        {
            return false;
        }
    }

    /// <summary>
    /// A subtle rolling in the viewing direction (pitch and roll, not turning to face the sides).
    /// </summary>
    [Serializable, VolumeComponentMenu("Lethal Poppers/Poppers Head Shake")]
    public sealed class PoppersHeadShake : VolumeComponent, IPostProcessComponent
    {
        /// <summary>
        /// Radians of peak rotation at Strength 1.
        /// </summary>
        public const float MaximumAngle = 0.035f;

        public ClampedFloatParameter Strength = new ClampedFloatParameter(0f, 0f, 1f);
        public FloatParameter Time = new FloatParameter(0f);

        public bool IsActive()
        {
            return Strength.value > 0.001f;
        }

        public bool IsTileCompatible()
        {
            return false;
        }
    }

    /// <summary>
    /// Property IDs are hashed once here. Each string must match the property name the shader
    /// declares.
    /// </summary>
    internal static class PoppersShaders
    {
        internal static readonly int BlurStrength = Shader.PropertyToID("_BlurStrength");
        internal static readonly int BlurTime = Shader.PropertyToID("_BlurTime");
        internal static readonly int ShakeStrength = Shader.PropertyToID("_ShakeStrength");
        internal static readonly int VignetteStrength = Shader.PropertyToID("_VignetteStrength");
        internal static readonly int ShakeAngles = Shader.PropertyToID("_ShakeAngles");
        internal static readonly int ReprojectionMatrix = Shader.PropertyToID("_ReprojectionMatrix");
    }

    /// <summary>
    /// The ssDOF component handed back is swapped for the head shake, which takes an order one
    /// lower than it had. The blur/shake effect goes one lower still.
    /// </summary>
    [HarmonyPatch(typeof(HDRISky), "SetupCustomPostProcessDOF")]
    internal static class HDRISkyPatches
    {
        private static PoppersShakeEffect effect;
        private static PoppersHeadShakeEffect headEffect;

        private static void Postfix(HDRISky __instance, ref CustomPostProcessVolumeComponent ssDOF)
        {
            // Both instances are created together, so checking one is enough. Unity's null check
            // also recreates them if they were destroyed.
            if (effect == null)
            {
                effect = ScriptableObject.CreateInstance<PoppersShakeEffect>();
                effect.name = "Lethal Poppers post process";
                // HideAndDontSave keeps UnloadUnusedAssets from freeing these instances, since no
                // scene references them.
                effect.hideFlags = HideFlags.HideAndDontSave;
                headEffect = ScriptableObject.CreateInstance<PoppersHeadShakeEffect>();
                headEffect.name = "Lethal Poppers head shake";
                headEffect.hideFlags = HideFlags.HideAndDontSave;
            }
            headEffect.customPostProcessOrder = ssDOF.customPostProcessOrder - 1;
            ssDOF = headEffect;
            effect.customPostProcessOrder = headEffect.customPostProcessOrder - 1;
        }
    }
}
