/*
 * Defines four volume components whose Strength values, plus Time for two of them, drive
 * full-screen HDRP post-processing. PoppersShakeEffect sends the blur, shake and vignette values
 * to one shader pass. PoppersHeadShakeEffect turns the head-shake strength and time into a small
 * pitch and roll of the picture. Both effects build their material from a hidden shader in Setup,
 * read the current volume stack on each Render, and destroy the material in Cleanup. A Harmony
 * postfix on HDRISky's DOF setup creates both effects once, hands back the head-shake effect in
 * place of the DOF component it is given, and orders both just before that component.
 */
using System;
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
        /// Zero by default and clamped to 0..1, so the component stays off until something raises
        /// it above the 0.001 threshold checked in IsActive.
        /// </summary>
        public ClampedFloatParameter Strength = new ClampedFloatParameter(0f, 0f, 1f);
        /// <summary>
        /// Seconds since the scene started.
        /// </summary>
        public FloatParameter Time = new FloatParameter(0f);

        /// <summary>
        /// Values at or below 0.001 count as off, so a strength that has faded to a tiny float does
        /// not keep the pass running.
        /// </summary>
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

        /// <summary>
        /// Scales MaximumAngle. Strength 0.5 gives a peak of 0.0175 radians.
        /// </summary>
        public ClampedFloatParameter Strength = new ClampedFloatParameter(0f, 0f, 1f);
        /// <summary>
        /// Phase input for the two sines in PoppersHeadShakeEffect.Render. It is read as given and
        /// is not advanced by this code.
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

    internal static class PoppersShaders
    {
        /// <summary>
        /// Property IDs are looked up once, when the class is first used, so Render sets values
        /// without hashing strings every frame.
        /// </summary>
        internal static readonly int BlurStrength = Shader.PropertyToID("_BlurStrength");
        internal static readonly int BlurTime = Shader.PropertyToID("_BlurTime");
        internal static readonly int ShakeStrength = Shader.PropertyToID("_ShakeStrength");
        internal static readonly int VignetteStrength = Shader.PropertyToID("_VignetteStrength");
        internal static readonly int ShakeAngles = Shader.PropertyToID("_ShakeAngles");
        internal static readonly int ReprojectionMatrix = Shader.PropertyToID("_ReprojectionMatrix");

        /// <summary>
        /// The shaders are hidden ones, found by name. Returns null while the shader cannot be had.
        /// </summary>
        internal static Material CreateMaterial(string shaderName)
        {
            Shader shader = Shader.Find(shaderName);
            // HideAndDontSave keeps the material out of the hierarchy and out of asset unloading,
            // which is why each effect destroys it itself in Cleanup.
            return shader != null ? new Material(shader) { hideFlags = HideFlags.HideAndDontSave } : null;
        }
    }

    /// <summary>
    /// Blur, double image and vignette in one full-screen pass, drawn from the volume stack's values.
    /// Without its shader the pass copies the picture unchanged.
    /// </summary>
    public sealed class PoppersShakeEffect : CustomPostProcessVolumeComponent, IPostProcessComponent
    {
        /// <summary>
        /// Null until Setup runs, and still null if the shader was not found. Render checks for
        /// that case.
        /// </summary>
        private Material material;

        public bool IsActive()
        {
            VolumeStack stack = VolumeManager.instance.stack;
            // The pass runs when any one of the three components is active. The other two are then
            // sent at their current strength, which may be zero.
            return stack.GetComponent<PoppersBlur>().IsActive() || stack.GetComponent<PoppersShake>().IsActive() || stack.GetComponent<PoppersVignette>().IsActive();
        }

        public bool IsTileCompatible()
        {
            return false;
        }

        public override void Setup()
        {
            material = PoppersShaders.CreateMaterial("Hidden/LethalPoppers/Shake");
        }

        public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
        {
            // Without a material the picture must still reach destination, so it is copied
            // unchanged.
            if (material == null)
            {
                cmd.Blit(source, destination);
                return;
            }
            VolumeStack stack = VolumeManager.instance.stack;
            PoppersBlur blur = stack.GetComponent<PoppersBlur>();
            material.SetFloat(PoppersShaders.BlurStrength, blur.Strength.value);
            material.SetFloat(PoppersShaders.BlurTime, blur.Time.value);
            material.SetFloat(PoppersShaders.ShakeStrength, stack.GetComponent<PoppersShake>().Strength.value);
            material.SetFloat(PoppersShaders.VignetteStrength, stack.GetComponent<PoppersVignette>().Strength.value);
            // All three strengths and the time are written on every frame, so the material always
            // shows the volume stack's current values.
            cmd.Blit(source, destination, material);
        }

        public override void Cleanup()
        {
            if (material != null)
            {
                UnityEngine.Object.Destroy(material);
            }
        }
    }

    /// <summary>
    /// Rolls the view by PoppersHeadShake: pitch and roll from two slow sines, no yaw. The shader
    /// samples the picture through the projection × rotation × inverse projection.
    /// </summary>
    public sealed class PoppersHeadShakeEffect : CustomPostProcessVolumeComponent, IPostProcessComponent
    {
        private Material material;

        public bool IsActive()
        {
            return VolumeManager.instance.stack.GetComponent<PoppersHeadShake>().IsActive();
        }

        public bool IsTileCompatible()
        {
            return false;
        }

        public override void Setup()
        {
            material = PoppersShaders.CreateMaterial("Hidden/LethalPoppers/HeadShake");
        }

        public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
        {
            if (material == null)
            {
                cmd.Blit(source, destination);
                return;
            }
            PoppersHeadShake shake = VolumeManager.instance.stack.GetComponent<PoppersHeadShake>();
            // Example: Strength 0.5 gives an amplitude of 0.0175 rad. At Time 0, pitch is 0 and
            // roll is 0.0175 × sin(1.3) ≈ 0.0169 rad.
            float amplitude = PoppersHeadShake.MaximumAngle * shake.Strength.value;
            // The two rates are unrelated, so the motion does not visibly repeat.
            float pitch = amplitude * Mathf.Sin(shake.Time.value * 0.9f);
            // The 1.3 phase offset means roll does not start at zero. At Time 0 the view is
            // already slightly rolled while pitch is level.
            float roll = amplitude * Mathf.Sin(shake.Time.value * 0.55f + 1.3f);
            // The raw angles go to the shader as well. The z and w slots are left at zero.
            material.SetVector(PoppersShaders.ShakeAngles, new Vector4(pitch, roll, 0f, 0f));
            Matrix4x4 projection = camera.camera.projectionMatrix;
            // Quaternion.Euler takes degrees, so the radian angles are converted. X carries pitch,
            // z carries roll, and the y (yaw) slot stays zero.
            Matrix4x4 rotation = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(pitch * Mathf.Rad2Deg, 0f, roll * Mathf.Rad2Deg), Vector3.one);
            // Read right to left, a screen position is taken back into view space, rotated, and
            // projected again. This maps each screen position to where it lands after the view is
            // rotated.
            material.SetMatrix(PoppersShaders.ReprojectionMatrix, projection * rotation * projection.inverse);
            cmd.Blit(source, destination, material);
        }

        public override void Cleanup()
        {
            if (material != null)
            {
                UnityEngine.Object.Destroy(material);
            }
        }
    }

    [HarmonyPatch(typeof(HDRISky), "SetupCustomPostProcessDOF")]
    internal static class HDRISkyPatches
    {
        /// <summary>
        /// Created once and reused by every later call. Both effects are made together, so the null
        /// check on effect covers headEffect too.
        /// </summary>
        private static PoppersShakeEffect effect;
        private static PoppersHeadShakeEffect headEffect;

        /// <summary>
        /// ssDOF arrives by ref, so assigning to it changes the component the caller receives.
        /// </summary>
        private static void Postfix(HDRISky __instance, ref CustomPostProcessVolumeComponent ssDOF)
        {
            if (effect == null)
            {
                effect = ScriptableObject.CreateInstance<PoppersShakeEffect>();
                effect.name = "Lethal Poppers post process";
                effect.hideFlags = HideFlags.HideAndDontSave;
                headEffect = ScriptableObject.CreateInstance<PoppersHeadShakeEffect>();
                headEffect.name = "Lethal Poppers head shake";
                headEffect.hideFlags = HideFlags.HideAndDontSave;
            }
            // Example: a DOF order of 10 puts the head shake at 9 and the shake effect at 8.
            headEffect.customPostProcessOrder = ssDOF.customPostProcessOrder - 1;
            // Only the head-shake effect is handed back in place of the DOF component. The shake
            // effect is given an order here but is not assigned.
            ssDOF = headEffect;
            effect.customPostProcessOrder = headEffect.customPostProcessOrder - 1;
        }
    }
}
