/*
 * Wraps one LocalUserHelpType value; the property name starts with a lowercase letter.
 */
using PrivoDor.Core.Utilities;

namespace PrivoDor.Core.Navigation_Parameters
{
    public class LocalUserHelpNavigateParam
    {
        public LocalUserHelpType localUserHelpType { get; set; }
    }
}
