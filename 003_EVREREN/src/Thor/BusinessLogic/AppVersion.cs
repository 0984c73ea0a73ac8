/*
 * Holds a three-part app version that Json.NET maps to the major, minor and build properties. It
 * compares and hashes by value, so equal versions match in collections, and it prints as
 * Major.Minor.Build.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Thor.BusinessLogic
{
    public class AppVersion
    {
        private const string JsonPropertyNameMajor = "major";
        private const string JsonPropertyNameMinor = "minor";
        private const string JsonPropertyNameBuild = "build";

        [JsonProperty(JsonPropertyNameMajor)]
        public ushort Major { get; set; }

        [JsonProperty(JsonPropertyNameMinor)]
        public ushort Minor { get; set; }

        [JsonProperty(JsonPropertyNameBuild)]
        public ushort Build { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            AppVersion ObjectAsAppVersion = obj as AppVersion;

            return ObjectAsAppVersion != null && Major == ObjectAsAppVersion.Major && Minor == ObjectAsAppVersion.Minor && Build == ObjectAsAppVersion.Build;
        }

        /// <summary>
        /// Equal versions return the same hash code, so dictionary or set lookups by value
        /// succeed.
        /// </summary>
        public override int GetHashCode()
        {
            // Example: 1.2.3 gives (1*31+2)*31+3 = 1026, while 3.2.1 gives 2946, so the order of
            // the parts matters.
            return unchecked((((Major * 31) + Minor) * 31) + Build);
        }

        public override string ToString()
        {
            // For example, 1.2.3 prints as "1.2.3", with no padding.
            return $"{this.Major}.{this.Minor}.{this.Build}";
        }
    }
}
