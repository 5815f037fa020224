// Stand-in for Unity.Collections' fixed-size strings (Unity.Collections), written for this project's build; not the package.
using System;
using System.Text;

namespace Unity.Collections
{
    static class FixedStringText
    {
        // A fixed string holds up to its size less 3 bytes of UTF-8; a longer source throws, as the package does.
        internal static string Fit(string source, int maxBytes, string type)
        {
            source ??= "";
            if (Encoding.UTF8.GetByteCount(source) > maxBytes)
                throw new ArgumentException($"{type}: Truncation while copying \"{source}\"");
            return source;
        }
    }

    /// <summary>
    /// The text is kept in a managed string reference, so unlike the package's struct, which holds
    /// its bytes inline, this type cannot go into native containers or jobs.
    /// </summary>
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        string text;
        public FixedString64Bytes(string source) { text = FixedStringText.Fit(source, 61, nameof(FixedString64Bytes)); }
        public bool IsEmpty => string.IsNullOrEmpty(text);
        public override string ToString() => text ?? "";
        public bool Equals(FixedString64Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString64Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static implicit operator FixedString64Bytes(string source) => new FixedString64Bytes(source);
        public static implicit operator string(FixedString64Bytes value) => value.ToString();
    }

    public struct FixedString512Bytes : IEquatable<FixedString512Bytes>
    {
        string text;
        public FixedString512Bytes(string source) { text = FixedStringText.Fit(source, 509, nameof(FixedString512Bytes)); }
        public bool IsEmpty => string.IsNullOrEmpty(text);
        public override string ToString() => text ?? "";
        public bool Equals(FixedString512Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString512Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static implicit operator FixedString512Bytes(string source) => new FixedString512Bytes(source);
        public static implicit operator string(FixedString512Bytes value) => value.ToString();
    }

    public struct FixedString4096Bytes : IEquatable<FixedString4096Bytes>
    {
        string text;
        public FixedString4096Bytes(string source) { text = FixedStringText.Fit(source, 4093, nameof(FixedString4096Bytes)); }
        public bool IsEmpty => string.IsNullOrEmpty(text);
        public override string ToString() => text ?? "";
        public bool Equals(FixedString4096Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString4096Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static implicit operator FixedString4096Bytes(string source) => new FixedString4096Bytes(source);
        public static implicit operator string(FixedString4096Bytes value) => value.ToString();
    }
}
