// Stand-in for URP's post-processing volumes (UnityEngine.Rendering), written from this project's calls; not Unity's code.
// No renderer: a volume only keeps its components and their parameter values, so scripts read back what they set.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>A post-processing volume in the scene; holds one profile.</summary>
    public class Volume : MonoBehaviour
    {
        VolumeProfile profileValue;

        /// <summary>The profile of this volume; an empty one is made on first use if none was assigned.</summary>
        public VolumeProfile profile
        {
            get => profileValue ??= ScriptableObject.CreateInstance<VolumeProfile>();
            set => profileValue = value;
        }
    }

    /// <summary>A list of volume components (overrides).</summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>First component of type T, if the profile has one.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T match) { component = match; return true; }
            component = null;
            return false;
        }

        /// <summary>Adds a component of type T (used by the scene builder); with overrides, every parameter is marked overridden.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (TryGet<T>(out _)) throw new InvalidOperationException($"Component {typeof(T).Name} already exists in the profile");
            var c = ScriptableObject.CreateInstance<T>();
            if (overrides) foreach (var p in c.Parameters()) p.overrideState = true;
            components.Add(c);
            return c;
        }
    }

    /// <summary>Base of every volume override; `active` switches it on or off.</summary>
    public abstract class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        internal IEnumerable<VolumeParameter> Parameters()
        {
            foreach (var f in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                if (f.GetValue(this) is VolumeParameter p) yield return p;
        }
    }

    public abstract class VolumeParameter
    {
        /// <summary>Whether the volume overrides this value.</summary>
        public bool overrideState;
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter(T value, bool overrideState) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public override string ToString() => $"{value} ({(overrideState ? "override" : "default")})";
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A float kept at or above `min`.</summary>
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; this.value = value; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    /// <summary>A float kept within [min, max].</summary>
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        { this.min = min; this.max = max; this.value = value; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum DepthOfFieldMode { Off, Gaussian, Bokeh }

    public sealed class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode>
    {
        public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public sealed class DepthOfField : VolumeComponent
    {
        public DepthOfFieldModeParameter mode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
        public ClampedFloatParameter focalLength = new ClampedFloatParameter(50f, 1f, 300f);
    }

    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
}

namespace UnityEngine.Rendering.Universal.Internal
{
    // ShieldGageSlider.cs imports this namespace and uses nothing from it; one type makes the namespace exist.
    internal static class NamespaceMarker { }
}
