/*
 * Holds one named authenticator extension value; the name must be non-empty, and the typed
 * constructors box int, bool and string values, the kinds that Extensions reads from CBOR.
 */
using System;

namespace EVREREN.SecurID.FidoUtils
{
    public class Extension
    {
        public string Name { get; }
        public object Value { get; }

        public Extension(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value cannot be null or empty", "name");
            }
            Name = name;
            Value = value;
        }

        public Extension(string name, int value) : this(name, (object)value)
        {
        }

        public Extension(string name, bool value) : this(name, (object)value)
        {
        }

        public Extension(string name, string value) : this(name, (object)value)
        {
        }
    }
}
