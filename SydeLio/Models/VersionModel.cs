/*
 * Decodes a packed version number: the last two decimal digits are the patch, the two before them
 * are the minor version, and the rest is the major version. Versions are ordered by the raw
 * number.
 */
using System;

namespace SydeLio.Models
{
    public class VersionModel : IComparable
    {
        public ushort Version { get; set; }
        /// <summary>
        /// Example: 10203 gives major 1, minor 2 and patch 3. The ushort limit of 65535 reads as
        /// v6.55.35.
        /// </summary>
        public int VersionMajor { get => Version / 10000; }
        public int VersionMinor { get => (Version % 10000) / 100; }
        public int VersionPatch { get => Version % 100; }

        public VersionModel(ushort version)
        {
            Version = version;
        }

        public override string ToString()
        {
            return $"v{VersionMajor}.{VersionMinor}.{VersionPatch}";
        }

        public int CompareTo(object obj)
        {
            if (obj is VersionModel otherVersion)
            {
                // Comparing the raw numbers gives the same order as comparing major, minor and
                // patch in turn, because each part occupies fixed decimal places.
                return Version.CompareTo(otherVersion.Version);
            }
            else if (obj == null)
            {
                return 1; // By convention, any object is greater than or placed after null
            }
            else
            {
                throw new ArgumentException("Object is not a VersionModel");
            }
        }
    }
}
