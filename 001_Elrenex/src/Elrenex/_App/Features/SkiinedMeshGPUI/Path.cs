/*
 * Path packs six boolean options into the bits of one int and stores its completion time and point
 * count as floats, so that each can be read back either as a float or as an exact integer. The
 * constructor and SetUseConstants share one rule: constant mode needs exactly four points. In
 * constant mode, the completion time is taken from a MeshInstancer's Ticks rather than from the
 * caller.
 */
using System;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public struct Path
    {
        public int path_id;
        /// <summary>
        /// Bit layout: 0 loop, 1 use_constants, 2 avg_path, 3 smoothing, 4 yaw_only, 5
        /// look_at_camera.
        /// </summary>
        private int flags;

        /// <summary>
        /// Held in hundredths of a second. For example, 2.5 seconds is stored as 250.
        /// </summary>
        private float _completion_time;
        public bool loop
        {
            get
            {
                return Bits.GetBit(flags, 0);
            }
            set
            {
                flags = Bits.SetBit(flags, 0, value);
            }
        }
        public bool use_constants
        {
            get
            {
                return Bits.GetBit(flags, 1);
            }
            private set
            {
                flags = Bits.SetBit(flags, 1, value);
            }
        }
        public bool avg_path
        {
            get
            {
                return Bits.GetBit(flags, 2);
            }
            set
            {
                flags = Bits.SetBit(flags, 2, value);
            }
        }
        public bool smoothing
        {
            get
            {
                return Bits.GetBit(flags, 3);
            }
            set
            {
                flags = Bits.SetBit(flags, 3, value);
            }
        }
        public bool yaw_only
        {
            get
            {
                return Bits.GetBit(flags, 4);
            }
            set
            {
                flags = Bits.SetBit(flags, 4, value);
            }
        }
        public bool look_at_camera
        {
            get
            {
                return Bits.GetBit(flags, 5);
            }
            set
            {
                flags = Bits.SetBit(flags, 5, value);
            }
        }




        /// <summary>
        /// Valid inputs run from 0.02 to 10000 seconds, and anything else throws. Setting 2.5
        /// stores 250, and reading it divides by 100 to give 2.5 again.
        /// </summary>
        public float PathCompletionTime
        {
            get
            {
                return _completion_time * 0.01f;
            }
            set
            {
                if (value < 0.02f || value > 10000)
                {
                    throw new Exception("Error invalid path completion time specified. Try a shorter or longer completion time please.");
                }
                _completion_time = value * 100f;
            }
        }
        /// <summary>
        /// The raw value is truncated before the multiply, so any fraction of a hundredth is lost.
        /// For example, a raw value of 250 gives 25000 ticks, which is 10000 ticks per second.
        /// </summary>
        public uint PathCompletionTicks
        {
            get
            {
                return ((uint)_completion_time) * 100;
            }
        }
        public float RawPathCompletionTime
        {
            get
            {
                return _completion_time;
            }
        }
        private float jpn;
        public float AvgWeight
        {
            readonly get
            {
                return jpn;
            }
            set
            {
                jpn = value;
            }
        }

        private float _len;
        public float LengthFloat
        {
            get
            {
                return _len;
            }
        }
        public int Length
        {
            get
            {
                return (int)_len;
            }
        }
        /// <summary>
        /// The extra 0.1 makes truncation in Length give back the exact count. For example, 4 is
        /// stored as 4.1, and Length returns 4.
        /// </summary>
        public void SetLength(in int length)
        {
            _len = length + 0.1f;
        }

        /// <summary>
        /// When val is true, the raw completion time is set to m.Ticks × 1E-4 with no ×100 scaling.
        /// For example, Ticks of 20000 gives a raw value of 2. The four-point check runs after the
        /// flag and the time have already been changed, so a throw leaves them modified.
        /// </summary>
        public void SetUseConstants(in bool val, in MeshInstancer m)
        {
            use_constants = val;
            if (val)
            {
                _completion_time = (float)((double)m.Ticks * 1E-4f);
                if (Length != 4 && use_constants)
                {
                    throw new Exception("Error, must have 4 points for use_constants=True");
                }
            }
        }
        /// <summary>
        /// The 0.1 offset lets a reader truncate the float back to the exact flag integer.
        /// </summary>
        public float Flags2Float()
        {
            return flags + 0.1f;
        }
        /// <summary>
        /// Only a positive id counts as initialized. The constructor sets 0, so a freshly built
        /// Path reports false.
        /// </summary>
        public bool Initialized()
        {
            return path_id > -1 && path_id != 0;
        }
        public Path
            (
            in int path_length,
            in MeshInstancer m = null,
            in bool loop = false,
            in bool use_constants = false,
            in bool avg_path = false,
            in float path_time = 1,
            in float avg_weight = 0.5f,
            in bool smoothing = false,
            in bool yaw_only = false,
            bool look_at_camera = false)
        {
            flags = 0;

            _completion_time = path_time * 100f;

            jpn = avg_weight;
            path_id = 0;
            _len = path_length + 0.1f;
            this.loop = loop;
            this.use_constants = use_constants;
            this.avg_path = avg_path;
            this.smoothing = smoothing;
            this.yaw_only = yaw_only;
            this.look_at_camera = look_at_camera;
            // Without an instancer, path_time is kept even in constant mode.
            if (use_constants && m != null)
            {
                _completion_time = (float)(((double)m.Ticks) * 1E-4f);
            }
            // This runs after every field has been assigned, so the rule holds whether or not an
            // instancer was passed.
            if (path_length != 4 && use_constants)
            {
                throw new Exception("Error, must have 4 points for use_constants=True");
            }
        }
    }
}
