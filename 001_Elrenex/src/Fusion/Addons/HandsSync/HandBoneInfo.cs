/*
 * Describes how one hand bone's rotation is packed. It holds a compression mode and a minimum and
 * maximum angle for each of X, Y and Z. ByteSize turns the mode into a payload size, and Validate
 * replaces any range with no width by a full -180 to 180 span.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Fusion.Addons.HandsSync
{
    [Serializable]
    public partial struct HandBoneInfo
    {
        public BoneAxisCompressionMode axisCompressionMode;
        public float XminRange;
        public float XmaxRange;
        public float YminRange;
        public float YmaxRange;
        public float ZminRange;
        public float ZmaxRange;

        /// <summary>
        /// Maps the mode to bytes. X, Y and Z alone each take 1. The three low-precision two-axis
        /// modes also fit in 1. Full two-axis modes take 2, XYZ takes 3 and Quaternion takes 16.
        /// Any other value returns 0.
        /// </summary>
        public int ByteSize
        {
            get
            {
                switch (axisCompressionMode)
                {
                    case BoneAxisCompressionMode.X:
                    case BoneAxisCompressionMode.Y:
                    case BoneAxisCompressionMode.Z:
                        return 1;
                    case BoneAxisCompressionMode.XYLowPrecision:
                    case BoneAxisCompressionMode.YZLowPrecision:
                    case BoneAxisCompressionMode.XZLowResolution:
                        return 1;
                    case BoneAxisCompressionMode.XY:
                    case BoneAxisCompressionMode.YZ:
                    case BoneAxisCompressionMode.XZ:
                        return 2;
                    case BoneAxisCompressionMode.XYZ:
                        return 3;
                    case BoneAxisCompressionMode.Quaternion:
                        return 16;
                    default:
                    {
                        return 0;
                    }
                }
            }
        }

        ///  Final range validate focus on don't give users error with changing range
        public void Validate()
        {
            // A range whose min equals its max has no width, so it becomes -180..180. For example,
            // X 0..0 becomes -180..180, while Y 10..90 is left alone. Only exact equality triggers
            // the reset, and each axis is checked on its own.
            if (XminRange == XmaxRange)
            {
                XminRange = -180;
                XmaxRange = 180;
            }

            if (YminRange == YmaxRange)
            {
                YminRange = -180;
                YmaxRange = 180;
            }

            if (ZminRange == ZmaxRange)
            {
                ZminRange = -180;
                ZmaxRange = 180;
            }
        }
    }
}
