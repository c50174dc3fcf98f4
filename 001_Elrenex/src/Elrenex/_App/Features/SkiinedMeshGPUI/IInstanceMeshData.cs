using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    /// <summary>
    /// Bit masks for the int DirtyFlags fields. Combine them with |, e.g. Position | Rotation |
    /// Scale = 7.
    /// </summary>
    public static class DirtyFlag
    {
        public const int None = 0;
        public const int Position = 1; // position
        public const int Rotation = 2; // rotation
        public const int Scale = 4; // scale
        /// <summary>
        /// ParentID is bit 6 (64) and GroupID is bit 4 (16), so the values are not listed in
        /// ascending order.
        /// </summary>
        public const int ParentID = 64; // parentID
        public const int GroupID = 16; // groupID
        public const int Data1 = 32; // data1

        /// <summary>
        /// props_InstanceId takes bit 3 (8), between Scale (4) and GroupID (16).
        /// </summary>
        public const int props_InstanceId = 8;
        public const int props_Color = 512;
        public const int props_Offset = 1024;
        public const int props_Tiling = 2048;
        public const int props_PathID = 16384;
        public const int props_AnimationID = 65536;
        public const int props_InstanceTicks = 524288;
        /// <summary>
        /// Some values are written as shifts and others in decimal, e.g. 524288 = 1 &lt;&lt; 19.
        /// Bits 7 and 8 (128, 256) are not used by any constant here.
        /// </summary>
        public const int propertyID = (1 << 12); // propertyID
        public const int props_Extra = (1 << 13); // extra
        public const int data2 = (1 << 15); // data2
        public const int props_pathInstanceTicks = (1 << 17); // pathInstanceTicks
        public const int SkeletonID = (1 << 18); // skeletonID
        public const int props_pad2 = (1 << 20); // pad2

        public const int radius = 32;
        public const int invisible = 32;

        public const int props_AnimationSpeed = 8192;
        public const int props_IsTextureAnimation = 8192;
        public const int props_AnimationPlayOnce = 8192;
        public const int props_AnimationCulling = 8192;
        public const int props_pathSpeed = 8192;
        /// <summary>
        /// -1 has every bit set in two's complement, so All &amp; flag is non-zero for any flag.
        /// </summary>
        public const int All = -1; // All flags
    }


    /// <summary>
    /// Enum counterpart of DirtyFlag with the same values for the members both define. Cast to int
    /// to store it in a DirtyFlags property.
    /// </summary>
    public enum DirtyFlags
    {
        None = 0,
        Position = 1, // position
        Rotation = 2, // rotation
        Scale = 4, // scale
        ParentID = 64, // parentID
        GroupID = 16, // groupID
        Data1 = 32, // data1

        props_InstanceId = 8,
        props_Color = 512, // GPU Instance color  for rendering

        props_Offset = 1024,
        props_Tiling = 2048, // UVTiling
        props_PathID = 16384,
        props_AnimationID = 65536, // animationID 
        props_InstanceTicks = 524288, // instanceTicks
        propertyID = (1 << 12), // propertyID
        props_Extra = (1 << 13), // extra (n) dirty
        data2 = (1 << 15), // data2

        props_pathInstanceTicks = (1 << 17), // pathInstanceTicks
        SkeletonID = (1 << 18), // skeletonID
         props_pad2 = (1 << 20), // pad2
        /// <summary>
        /// Every bit is set, so a value holding All passes any HasFlag test.
        /// </summary>
        All = -1 // All flags
    }

    /// <summary>
    /// Equivalent to "InstanceMeshData". Added shared props set.
    /// </summary>
    public interface IInstanceMeshData
    {
        Quaternion rotation { get; set; }

        /// <summary>
        /// Id of the instance the interface is implemented on
        /// </summary>
        int id { get; set; }

        /// <summary>
        /// "visibilityGroup" Index for the group the this part is inside (to filter visibility on a group by group basis, e.g. lamp posts, so many groups with same mesh and seperate control of their visibility per effect)
        /// </summary>
        ushort groupID { get; set; } // because we have potentially 1000s of UpdateTRIOps/, we user a smalle int to store group id.

        /// <summary>
        /// Flags on override UV, Color etc. 
        /// </summary>
        int data1 { get; set; }

        /// <summary>
        /// id(index) for parent instane this instance is in -1 if not in hierarcy
        /// </summary>
        int parentID { get; set; }

        /// <summary>
        /// Each props_ member has a matching DirtyFlag bit, e.g. props_color goes with props_Color
        /// (512).
        /// </summary>
        int props_color { get; set; }
        Vector2 props_offset { get; set; }
        Vector2 props_tiling { get; set; }

        /// <summary>
        /// Used to store a propertyID used for different sets of property data for animation of colors and UV sets of the parts/instance (Used with Stoplights )
        /// </summary>
        int propertyID { get; set; }

        /// <summary>
        /// Used to store extra data about animation and behaiour 
        /// </summary>
        int props_extra { get; set; }

        /// <summary>
        /// Used to store a propertyID used for different sets of property data for animation of colors and UV sets of the parts/instance
        /// </summary>
        int props_animationID { get; set; }

        /// <summary>
        /// skeletonID for the isntance de indeix - this si used when animating bone per instance to bind data to offset/tiling ticks , path distance etc internally from the grahic shader
        /// </summary>
        int skeletonID { get; set; }

        /// <summary>
        /// 12 bits filed - used fortiling offset UV by 1000 so we can get 3 decimals in precsision when their value potentially go from 0-1. This is inic ease offsetting begin to wait untit it starts by having the same XY offset.
        /// </summary>
        uint props_instanceTicks { get; set; }

        /// <summary>
        /// Flags marking which fields changed (see DirtyFlag)
        /// </summary>
        int DirtyFlags { get; set; }


        /// <summary>
        /// path id for sets of arrays that cde a path predefine path coordsinates in worldspace in format of X and Z
        /// </summary>
        int props_pathID { get; set; }

        int props_pad2 { get; set; }

        /// <summary>
        /// 12 bits filed - used fortiling offset UV by 1000 so we can get 3 decimals in precsision when their value potentially go from 0-1. This is inic ease offsetting begin to wait untit it starts by having the same XY offset.
        /// </summary>
        uint props_pathInstanceTicks { get; set; }

        /// <summary>
        /// Read-only: implementers compute it and callers cannot set it.
        /// </summary>
        bool HasProperties { get; }

        /// <summary>
        /// Pairs with the DirtyFlag.data2 bit, 1 &lt;&lt; 15 = 32768.
        /// </summary>
        int data2 { get; set; }

    }




    /// <summary>
    /// The same props fields without the props_ prefix. pathStartTick is a ulong, wider than the
    /// uint tick fields.
    /// </summary>
    public interface InstanceDataProps
    {
        Vector2 offset { get; set; }
        Vector2 tiling { get; set; }

        int instance_id { get; set; }

        int color { get; set; }
        uint instanceTicks { get; set; }

        int animationID { get; set; }
        int pathID { get; set; }
        int extra { get; set; }
        int propertyID { get; set; }
        int DirtyFlags { get; set; }


        uint pathInstanceTicks { get; set; }
        int pad2 { get; set; }
        ulong pathStartTick { get; set; }
    }



    /// <summary>
    /// Only DirtyFlags is writable. id is read-only, and the group comes from a method.
    /// </summary>
    public interface InstanceMeshDelta
    {


        int DirtyFlags { get; set; }

        /// <summary>
        /// instance id (parts)
        /// </summary>
        int id { get; }

        /// <summary>
        /// VisibilityGroup groupid
        /// </summary>
        /// <returns></returns>
        ushort GetGroupID();

    }


    public interface InstanceMeshSet
    {
        /// <summary>
        /// Generic with an interface constraint, so struct implementers are passed by readonly
        /// reference without boxing.
        /// </summary>
        void Set<T>(in T item) where T : IInstanceMeshData;
        void Delete<T>(in T item) where T : IInstanceMeshData;
    }
}
