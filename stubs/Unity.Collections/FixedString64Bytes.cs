// Stand-in for Unity.Collections' FixedString64Bytes: an unmanaged UTF-8 string of at most 61 bytes.
using System;
using System.Text;

namespace Unity.Collections
{
    [Serializable]
    public unsafe struct FixedString64Bytes : IEquatable<FixedString64Bytes>, IComparable<FixedString64Bytes>
    {
        public const int UTF8MaxLengthInBytes = 61;

        private ushort utf8LengthInBytes;
        private fixed byte bytes[62];

        public FixedString64Bytes(string source)
        {
            utf8LengthInBytes = 0;
            if (string.IsNullOrEmpty(source)) return;
            byte[] utf8 = Encoding.UTF8.GetBytes(source);
            if (utf8.Length > UTF8MaxLengthInBytes)
                throw new ArgumentException($"Value '{source}' ({utf8.Length} bytes) is too long for FixedString64Bytes (max {UTF8MaxLengthInBytes}).");
            for (int i = 0; i < utf8.Length; i++) bytes[i] = utf8[i];
            utf8LengthInBytes = (ushort)utf8.Length;
        }

        public int Length
        {
            get => utf8LengthInBytes;
            // An out-of-range length is clamped here; Unity.Collections does not clamp, and throws
            // when its safety checks are on.
            set => utf8LengthInBytes = (ushort)Math.Clamp(value, 0, UTF8MaxLengthInBytes);
        }

        public int Capacity => UTF8MaxLengthInBytes;
        public bool IsEmpty => utf8LengthInBytes == 0;

        public byte this[int index]
        {
            get
            {
                if ((uint)index >= utf8LengthInBytes) throw new IndexOutOfRangeException();
                return bytes[index];
            }
            set
            {
                if ((uint)index >= utf8LengthInBytes) throw new IndexOutOfRangeException();
                bytes[index] = value;
            }
        }

        public override string ToString()
        {
            if (utf8LengthInBytes == 0) return string.Empty;
            var buffer = new byte[utf8LengthInBytes];
            for (int i = 0; i < buffer.Length; i++) buffer[i] = bytes[i];
            return Encoding.UTF8.GetString(buffer);
        }

        public string ConvertToString() => ToString();

        public void Clear() => utf8LengthInBytes = 0;

        /// <summary>Copies as many whole characters of the source as fit.</summary>
        public void CopyFromTruncated(string source)
        {
            utf8LengthInBytes = 0;
            if (string.IsNullOrEmpty(source)) return;
            int chars = source.Length;
            while (Encoding.UTF8.GetByteCount(source.Substring(0, chars)) > UTF8MaxLengthInBytes)
                chars -= chars > 1 && char.IsLowSurrogate(source[chars - 1]) ? 2 : 1;
            this = new FixedString64Bytes(source.Substring(0, chars));
        }

        public bool Equals(FixedString64Bytes other)
        {
            if (utf8LengthInBytes != other.utf8LengthInBytes) return false;
            for (int i = 0; i < utf8LengthInBytes; i++)
                if (bytes[i] != other.bytes[i]) return false;
            return true;
        }

        public int CompareTo(FixedString64Bytes other) => string.CompareOrdinal(ToString(), other.ToString());
        public override bool Equals(object obj) => obj is FixedString64Bytes o && Equals(o) || obj is string s && ToString() == s;
        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(in FixedString64Bytes a, in FixedString64Bytes b) => a.Equals(b);
        public static bool operator !=(in FixedString64Bytes a, in FixedString64Bytes b) => !a.Equals(b);
        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes(s);
    }
}
