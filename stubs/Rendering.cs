// Stand-in for Unity's volume framework and HDRP (UnityEngine.Rendering, UnityEngine.Rendering.HighDefinition).
// Volumes blend into a stack that can be read back, and RenderStep, the stand-in's own, runs the custom
// post-process passes in order each frame, recording every full-screen draw instead of drawing it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Imitates Unity's volume parameters and volume stack, and HDRP's custom post-processing.
    /// Parameters clamp when set, and GetComponent blends the live global volumes into a cached
    /// pair of default and blended instances on every call. RenderStep.Render asks HDRISky for the
    /// DOF pass, then sets up and runs the active custom passes in order into a CommandBuffer that
    /// keeps each Blit as a Draw.
    /// </summary>
    public interface IPostProcessComponent
    {
        bool IsActive();
        bool IsTileCompatible();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VolumeComponentMenuAttribute : Attribute
    {
        public VolumeComponentMenuAttribute(string menu)
        {
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState;

        internal abstract void CopyValue(VolumeParameter source);
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        internal override void CopyValue(VolumeParameter source) => m_Value = ((VolumeParameter<T>)source).m_Value;
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, min, max);
        }
    }

    public class MinFloatParameter : FloatParameter
    {
        public float min;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Max(value, min);
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        internal VolumeParameter[] parameters => GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Where(member => member.FieldType.IsSubclassOf(typeof(VolumeParameter)))
            .Select(member => (VolumeParameter)member.GetValue(this)).ToArray();
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent
        {
            // The same component type can be added twice here; Unity throws
            // InvalidOperationException when the profile already has one.
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public float weight = 1f;
        public VolumeProfile sharedProfile;
    }

    public sealed class VolumeManager
    {
        public static VolumeManager instance { get; } = new VolumeManager();
        public VolumeStack stack { get; } = new VolumeStack();
    }

    public sealed class VolumeStack
    {
        private readonly Dictionary<Type, (VolumeComponent Defaults, VolumeComponent Blended)> components = new Dictionary<Type, (VolumeComponent, VolumeComponent)>();

        // Each parameter takes the value of the highest-priority live global volume that overrides it,
        // else its default.
        public T GetComponent<T>() where T : VolumeComponent
        {
            if (!components.TryGetValue(typeof(T), out var pair))
            {
                components[typeof(T)] = pair = (ScriptableObject.CreateInstance<T>(), ScriptableObject.CreateInstance<T>());
            }
            // Blending happens on each call here rather than in a per-frame VolumeManager update.
            // Weight only decides whether a volume counts, and the highest-priority override is
            // copied whole, while Unity interpolates each parameter by the volume's weight. Local
            // volumes are left out altogether.
            VolumeParameter[][] layers = Resources.FindObjectsOfTypeAll<Volume>()
                .Where(volume => volume.enabled && volume.isGlobal && volume.weight > 0f && volume.sharedProfile != null && volume.gameObject.activeInHierarchy)
                .OrderByDescending(volume => volume.priority)
                .SelectMany(volume => volume.sharedProfile.components.OfType<T>().Where(component => component.active))
                .Select(component => component.parameters).ToArray();
            VolumeParameter[] defaults = pair.Defaults.parameters;
            VolumeParameter[] blended = pair.Blended.parameters;
            for (int i = 0; i < blended.Length; i++)
            {
                blended[i].CopyValue(layers.Select(layer => layer[i]).FirstOrDefault(parameter => parameter.overrideState) ?? defaults[i]);
            }
            return (T)pair.Blended;
        }
    }

    public sealed class RTHandle
    {
        internal RTHandle()
        {
        }
    }

    // One full-screen draw: the pass that made it and its material's values at the time, or no values when
    // the pass copied its source unchanged.
    public sealed record Draw(string Pass, IReadOnlyDictionary<string, object> Values);

    public sealed class CommandBuffer
    {
        // Stand-in only: the draws recorded in this buffer.
        public readonly List<Draw> draws = new List<Draw>();
        internal string pass;

        public void Blit(RTHandle source, RTHandle destination, Material material = null) =>
            draws.Add(new Draw(pass, material == null ? null : new Dictionary<string, object>(material.values)));
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum DepthOfFieldMode
    {
        Off,
        Manual,
    }

    public sealed class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode>
    {
        public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public sealed class DepthOfField : VolumeComponent
    {
        public DepthOfFieldModeParameter focusMode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public MinFloatParameter farFocusStart = new MinFloatParameter(10f, 0f);
        public MinFloatParameter farFocusEnd = new MinFloatParameter(20f, 0f);
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class LensDistortion : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -1f, 1f);
    }

    public sealed class HDCamera
    {
        public readonly Camera camera;

        internal HDCamera(Camera camera)
        {
            this.camera = camera;
        }
    }

    public abstract class CustomPostProcessVolumeComponent : VolumeComponent
    {
        public int customPostProcessOrder;
        internal bool setUp;

        public virtual void Setup()
        {
        }

        public abstract void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination);

        public virtual void Cleanup()
        {
        }

        private void OnDestroy() => Cleanup();
    }

    public class HDRISky : VolumeComponent
    {
        internal GameDepthOfField gamePass;

        // Hands back the game's own depth-of-field pass, which runs at order 10.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetupCustomPostProcessDOF(ref CustomPostProcessVolumeComponent ssDOF)
        {
            if (gamePass == null)
            {
                gamePass = CreateInstance<GameDepthOfField>();
                gamePass.name = "Game depth of field";
                gamePass.customPostProcessOrder = 10;
            }
            ssDOF = gamePass;
        }
    }

    // The game's depth-of-field pass. Its shader is art that is not here, so it copies the picture.
    internal sealed class GameDepthOfField : CustomPostProcessVolumeComponent
    {
        public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination) => cmd.Blit(source, destination);
    }

    // Stand-in only: renders the main camera's custom post-processing for one frame. The pass handed back
    // in ssDOF takes the game's DOF slot; it and every other live custom pass run in ascending order, each
    // only while it is active, set up before its first use.
    public static class RenderStep
    {
        private static readonly HDRISky sky = ScriptableObject.CreateInstance<HDRISky>();
        private static readonly RTHandle source = new RTHandle();
        private static readonly RTHandle destination = new RTHandle();

        public static CommandBuffer lastFrame { get; private set; } = new CommandBuffer();

        internal static void Render(Camera camera)
        {
            CustomPostProcessVolumeComponent ssDOF = null;
            sky.SetupCustomPostProcessDOF(ref ssDOF);
            var cmd = new CommandBuffer();
            var hdCamera = new HDCamera(camera);
            foreach (CustomPostProcessVolumeComponent pass in Resources.FindObjectsOfTypeAll<CustomPostProcessVolumeComponent>()
                .Where(pass => pass == ssDOF || pass != sky.gamePass).OrderBy(pass => pass.customPostProcessOrder))
            {
                if (pass is IPostProcessComponent component && !component.IsActive())
                {
                    continue;
                }
                if (!pass.setUp)
                {
                    pass.setUp = true;
                    pass.Setup();
                }
                cmd.pass = pass.name;
                pass.Render(cmd, hdCamera, source, destination);
            }
            lastFrame = cmd;
        }
    }
}
