/*
 * Maps AuthChallengeConfirmationMethod values to and from their names, using None as the fallback
 * in both directions.
 */
using EVREREN.SecurID;
using System;

namespace PrivoDor.Core.Utilities
{
    public class StringConversions
    {
        public static string EnumToString(Enum _enum)
        {
            // Any other enum type, or a value of this enum outside the four listed, falls through
            // to the "None" return below.
            if (_enum is AuthChallengeConfirmationMethod)
            {
                switch (_enum)
                {
                    case AuthChallengeConfirmationMethod.None:
                        return "None";

                    case AuthChallengeConfirmationMethod.Visual:
                        return "Visual";

                    case AuthChallengeConfirmationMethod.Input:
                        return "Input";

                    case AuthChallengeConfirmationMethod.Choice:
                        return "Choice";
                };
            }

            {
                return "None";
            }
        }

        public static AuthChallengeConfirmationMethod StringtoEnum(string str)
        {
            // Matching is exact and case-sensitive: "Choice" gives Choice, but "choice", an empty
            // string or null all take the default and give None.
            switch (str)
            {
                case "None":
                    return AuthChallengeConfirmationMethod.None;

                case "Visual":
                    return AuthChallengeConfirmationMethod.Visual;

                case "Input":
                    return AuthChallengeConfirmationMethod.Input;

                case "Choice":
                    return AuthChallengeConfirmationMethod.Choice;

                default:
                    return AuthChallengeConfirmationMethod.None;
            }
        }
    }
}
