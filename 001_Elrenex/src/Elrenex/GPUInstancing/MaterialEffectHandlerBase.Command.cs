/*
 * Turns an effect command into material property writes. MaterialEffectCommand carries a mode,
 * color, intensity and speed, each with a flag saying whether it is present, and a handler maps
 * each of those four channels to a list of property names and a transform. Apply writes each
 * present channel through the given MaterialEffectRuntimeState and returns true if any write
 * reported a change; ApplyStop sends the Off command, which zeroes every channel.
 * StandardMaterialEffectHandler binds each channel to one property.
 */
using System;

using UnityEngine;

namespace Elrenex.GPUInstancing
{
    public readonly struct MaterialEffectCommand
    {
        /// <summary>
        /// All Has flags default to true, so Off writes mode 0, black, zero intensity and zero
        /// speed to every mapped property.
        /// </summary>
        public static readonly MaterialEffectCommand Off = new MaterialEffectCommand(
            mode: 0, color: Color.black, intensity: 0f, speed: 0f);

        public readonly int Mode;
        public readonly Color Color;
        public readonly float Intensity;
        public readonly float Speed;

        /// <summary>
        /// A false flag makes Apply skip that channel entirely, so a command can update, say, only
        /// the color and leave the other properties as they were.
        /// </summary>
        public readonly bool HasMode;
        public readonly bool HasColor;
        public readonly bool HasIntensity;
        public readonly bool HasSpeed;

        public MaterialEffectCommand(
            int mode,
            Color color,
            float intensity,
            float speed,
            bool hasMode = true,
            bool hasColor = true,
            bool hasIntensity = true,
            bool hasSpeed = true)
        {
            Mode = mode;
            Color = color;
            Intensity = intensity;
            Speed = speed;
            HasMode = hasMode;
            HasColor = hasColor;
            HasIntensity = hasIntensity;
            HasSpeed = hasSpeed;
        }
    }

    public abstract class MaterialEffectHandlerBase : IMaterialEffectHandler
    {
        /// <summary>
        /// One command value may be written to several property names; null or whitespace entries
        /// are skipped when writing.
        /// </summary>
        private readonly string[] _modeProperties;
        private readonly string[] _colorProperties;
        private readonly string[] _intensityProperties;
        private readonly string[] _speedProperties;

        /// <summary>
        /// Applied to the command value before writing; the mode transform also turns the int into
        /// the float that SetFloat stores.
        /// </summary>
        private readonly Func<int, float> _modeTransform;
        private readonly Func<Color, Color> _colorTransform;
        private readonly Func<float, float> _intensityTransform;
        private readonly Func<float, float> _speedTransform;

        protected MaterialEffectHandlerBase(
            string[] modeProperties = null,
            string[] colorProperties = null,
            string[] intensityProperties = null,
            string[] speedProperties = null,
            Func<int, float> modeTransform = null,
            Func<Color, Color> colorTransform = null,
            Func<float, float> intensityTransform = null,
            Func<float, float> speedTransform = null)
        {
            // Null lists become empty arrays, so that channel's loop runs zero times and
            // contributes no change.
            _modeProperties = modeProperties ?? Array.Empty<string>();
            _colorProperties = colorProperties ?? Array.Empty<string>();
            _intensityProperties = intensityProperties ?? Array.Empty<string>();
            _speedProperties = speedProperties ?? Array.Empty<string>();

            // Missing transforms default to identity; for mode this just widens the int to float.
            _modeTransform = modeTransform ?? (value => value);
            _colorTransform = colorTransform ?? (value => value);
            _intensityTransform = intensityTransform ?? (value => value);
            _speedTransform = speedTransform ?? (value => value);
        }

        public virtual bool Apply(MaterialEffectRuntimeState state, in MaterialEffectCommand command)
        {
            if (state == null)
            {
                return false;
            }

            // changed stays true once any channel reports a change; each write call still runs,
            // since the right side of |= is always evaluated.
            var changed = false;

            if (command.HasMode)
            {
                changed |= SetFloat(state, _modeProperties, _modeTransform(command.Mode));
            }

            if (command.HasColor)
            {
                changed |= SetColor(state, _colorProperties, _colorTransform(command.Color));
            }

            if (command.HasIntensity)
            {
                changed |= SetFloat(state, _intensityProperties, _intensityTransform(command.Intensity));
            }

            if (command.HasSpeed)
            {
                changed |= SetFloat(state, _speedProperties, _speedTransform(command.Speed));
            }

            return changed;
        }

        public virtual bool ApplyStop(MaterialEffectRuntimeState state)
        {
            return Apply(state, MaterialEffectCommand.Off);
        }

        private static bool SetFloat(MaterialEffectRuntimeState state, string[] propertyNames, float value)
        {
            var changed = false;
            for (var i = 0; i < propertyNames.Length; i++)
            {
                var property = propertyNames[i];
                if (string.IsNullOrWhiteSpace(property))
                {
                    continue;
                }

                // Whether a write counts as a change is decided by the bool state.SetFloat
                // returns; true from any single property makes the whole call true.
                changed |= state.SetFloat(property, value);
            }

            return changed;
        }

        private static bool SetColor(MaterialEffectRuntimeState state, string[] propertyNames, Color value)
        {
            var changed = false;
            for (var i = 0; i < propertyNames.Length; i++)
            {
                var property = propertyNames[i];
                if (string.IsNullOrWhiteSpace(property))
                {
                    continue;
                }

                changed |= state.SetColor(property, value);
            }

            return changed;
        }
    }

    public sealed class StandardMaterialEffectHandler : MaterialEffectHandlerBase
    {
        /// <summary>
        /// Maps each channel to a single property with no transforms, e.g. a command with intensity
        /// 2 writes 2 to _EmissionIntensity.
        /// </summary>
        public StandardMaterialEffectHandler()
            : base(
                modeProperties: new[] { "_Mode" },
                colorProperties: new[] { "_EmissionColor" },
                intensityProperties: new[] { "_EmissionIntensity" },
                speedProperties: new[] { "_Speed" })
        {
        }
    }
}
