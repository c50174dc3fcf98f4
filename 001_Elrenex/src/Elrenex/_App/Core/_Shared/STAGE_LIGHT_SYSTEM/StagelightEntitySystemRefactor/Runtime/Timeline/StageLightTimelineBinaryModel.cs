/*
 * Converts stage light cue lists to and from a binary blob: a header of seven ints, then the raw
 * in-memory bytes of each cue struct, then each shader cue struct. Serialize writes the header and
 * both blocks in that order. TryLoad reads the header back and rejects the data unless the tag,
 * format version and both struct sizes match the running build, and only then copies the blocks
 * into the caller's lists. Because the blocks are raw struct memory, the data can only be read by
 * code whose struct sizes match the code that wrote it.
 */
using System.Collections.Generic;
using System.IO;
using StagelightEntitySystemRefactor;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace Elrenex._App.Core._Shared.STAGE_LIGHT_SYSTEM.StagelightEntitySystemRefactor.Runtime.Timeline
{
    public static class StageLightTimelineBinaryModel
    {
        private const int Magic = 0x42544C53; // SLTB
        private const int FormatVersion = 1;
        /// <summary>
        /// Seven 4-byte ints: tag, version, two struct sizes, source hash, cue count and shader cue
        /// count, so 7 × 4 = 28.
        /// </summary>
        private const int HeaderSize = 28;

        public const string FileExtension = ".sltb";

        /// <summary>
        /// Null lists count as empty and write no block. The capacity is exact, so the stream never
        /// has to grow: for example, 10 cues of a 48-byte struct and no shader cues give 28 + 480 =
        /// 508 bytes.
        /// </summary>
        public static byte[] Serialize(
            List<StageLightCueElement> cues,
            List<StageLightShaderCueElement> shaderCues,
            int sourceHash)
        {
            int cueCount = cues?.Count ?? 0;
            int shaderCueCount = shaderCues?.Count ?? 0;
            int capacity = HeaderSize
                + cueCount * StructSize<StageLightCueElement>()
                + shaderCueCount * StructSize<StageLightShaderCueElement>();

            using var memory = new MemoryStream(capacity);
            using var writer = new BinaryWriter(memory);

            // The write order here must match the read order in TryLoad field for field.
            writer.Write(Magic);
            writer.Write(FormatVersion);
            writer.Write(StructSize<StageLightCueElement>());
            writer.Write(StructSize<StageLightShaderCueElement>());
            writer.Write(sourceHash);
            writer.Write(cueCount);
            writer.Write(shaderCueCount);

            WriteStructBlock(writer, cues, cueCount);
            WriteStructBlock(writer, shaderCues, shaderCueCount);

            writer.Flush();
            return memory.ToArray();
        }

        /// <summary>
        /// Both lists must be non-null, because they are cleared before the try block. On any
        /// header mismatch, truncated block or exception it returns false, leaves both lists empty
        /// and sets sourceHash to 0. It also returns false for well-formed data that holds no cues
        /// of either kind.
        /// </summary>
        public static bool TryLoad(
            byte[] bytes,
            List<StageLightCueElement> cues,
            List<StageLightShaderCueElement> shaderCues,
            out int sourceHash)
        {
            sourceHash = 0;
            cues.Clear();
            shaderCues.Clear();

            // Data shorter than the header cannot be checked at all, so it is rejected before any
            // read.
            if (bytes == null || bytes.Length < HeaderSize)
            {
                return false;
            }

            try
            {
                using var memory = new MemoryStream(bytes, false);
                using var reader = new BinaryReader(memory);

                int magic = reader.ReadInt32();
                int version = reader.ReadInt32();
                int cueStructSize = reader.ReadInt32();
                int shaderCueStructSize = reader.ReadInt32();

                // All four fixed fields are read before any is checked, and the first mismatch
                // rejects the data.
                if (magic != Magic)
                {
                    return false;
                }

                if (version != FormatVersion)
                {
                    return false;
                }

                if (cueStructSize != StructSize<StageLightCueElement>())
                {
                    return false;
                }

                if (shaderCueStructSize != StructSize<StageLightShaderCueElement>())
                {
                    return false;
                }

                sourceHash = reader.ReadInt32();
                int cueCount = reader.ReadInt32();
                int shaderCueCount = reader.ReadInt32();

                // Negative counts can only come from corrupt data, and ReadStructBlock would
                // otherwise skip them without error.
                if (cueCount < 0 || shaderCueCount < 0)
                {
                    sourceHash = 0;
                    return false;
                }

                ReadStructBlock(reader, cueCount, cueStructSize, cues);
                ReadStructBlock(reader, shaderCueCount, shaderCueStructSize, shaderCues);

                return cues.Count > 0 || shaderCues.Count > 0;
            }
            catch
            {
                // Truncation errors thrown by ReadStructBlock end up here, and so do reader
                // end-of-stream errors. Partly filled lists are cleared, so callers never get half
                // a timeline.
                sourceHash = 0;
                cues.Clear();
                shaderCues.Clear();
                return false;
            }
        }

        /// <summary>
        /// This is the unmanaged size including padding, and it is the same stride used to walk the
        /// raw blocks in both directions.
        /// </summary>
        private static int StructSize<T>() where T : unmanaged
        {
            return UnsafeUtility.SizeOf<T>();
        }

        /// <summary>
        /// Copies count structs into one contiguous byte buffer laid out like an array, then writes
        /// it in a single call. count must not exceed list.Count. With count 0 nothing is written,
        /// which also covers a null list.
        /// </summary>
        private static unsafe void WriteStructBlock<T>(BinaryWriter writer, List<T> list, int count) where T : unmanaged
        {
            if (count == 0)
            {
                return;
            }

            int size = StructSize<T>();
            var buffer = new byte[size * count];
            fixed (byte* bytePtr = buffer)
            {
                for (int i = 0; i < count; i++)
                {
                    UnsafeUtility.WriteArrayElement(bytePtr, i, list[i]);
                }
            }

            writer.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads size × count bytes and reinterprets them as an array of T, appending each element
        /// to output. Example: count 3 and size 16 read 48 bytes; if only 40 bytes remain,
        /// ReadBytes returns 40 and the length check throws.
        /// </summary>
        private static unsafe void ReadStructBlock<T>(BinaryReader reader, int count, int size, List<T> output) where T : unmanaged
        {
            if (count <= 0)
            {
                return;
            }

            var data = reader.ReadBytes(size * count);
            if (data.Length != size * count)
            {
                throw new EndOfStreamException("Timeline binary block is truncated.");
            }

            // Grows the list once so the adds below do not reallocate repeatedly.
            if (output.Capacity < output.Count + count)
            {
                output.Capacity = output.Count + count;
            }
            fixed (byte* bytePtr = data)
            {
                for (int i = 0; i < count; i++)
                {
                    var value = UnsafeUtility.ReadArrayElement<T>(bytePtr, i);
                    output.Add(value);
                }
            }
        }
    }
}
