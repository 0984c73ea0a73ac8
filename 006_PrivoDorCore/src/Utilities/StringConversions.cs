using EVREREN.SecurID;
using System;

namespace PrivoDor.Core.Utilities
{
    public class StringConversions
    {
        /// <summary>
        /// Converts an AuthChallengeConfirmationMethod to its display text. Any other enum type,
        /// and any value not listed, gives "None".
        /// </summary>
        public static string EnumToString(Enum _enum)
        {
            if (_enum is AuthChallengeConfirmationMethod)
            {
                switch (_enum)
                {
                    case AuthChallengeConfirmationMethod.none:
                        return "None";

                    case AuthChallengeConfirmationMethod.visual:
                        return "Visual";

                    case AuthChallengeConfirmationMethod.input:
                        return "Input";

                    case AuthChallengeConfirmationMethod.choice:
                        return "Choice";
                };
            }

            {
                return "None";
            }
        }

        /// <summary>
        /// Reverse of EnumToString. The match is exact and case-sensitive, so "visual", null or
        /// unknown text all give none.
        /// </summary>
        public static AuthChallengeConfirmationMethod StringtoEnum(string str)
        {
            switch (str)
            {
                case "None":
                    return AuthChallengeConfirmationMethod.none;

                case "Visual":
                    return AuthChallengeConfirmationMethod.visual;

                case "Input":
                    return AuthChallengeConfirmationMethod.input;

                case "Choice":
                    return AuthChallengeConfirmationMethod.choice;

                default:
                    return AuthChallengeConfirmationMethod.none;
            }
        }
    }
}
