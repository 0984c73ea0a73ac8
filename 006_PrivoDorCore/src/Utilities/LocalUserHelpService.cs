/*
 * Picks the local help page for the current culture and returns it as a WPF pack URI with the
 * siteoforigin authority, which resolves against the application's site of origin rather than an
 * embedded resource. The culture name is matched by prefix in a fixed order, and English is the
 * answer for every unmatched culture and for any exception.
 */
using System;
using System.Globalization;

namespace PrivoDor.Core.Utilities
{
    static class LocalUserHelpService
    {
            public static string GetFilePathName()
            {
                // Any exception while reading or matching the culture is caught below and answered
                // with the English page.
                try
                {
                    // CurrentCulture, not CurrentUICulture, decides the language, so the regional
                    // format setting rather than the display language drives the choice; the
                    // invariant culture's empty name matches no prefix and gets English.
                    string _culture = CultureInfo.CurrentCulture.Name;

                    // Matching uses String.StartsWith, whose single-string overload compares with
                    // the current culture. Two-letter prefixes cover every region, so de-AT gives
                    // the German page, while es-ES, pt-BR and zh-CN are full names: es-MX, pt-PT
                    // and zh-TW all fall through to English.
                    if (_culture.StartsWith("en"))
                    {
                        // English (en) and all English Subcultures
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2.htm";
                    }

                    else if (_culture.StartsWith("de"))
                    {
                        // German (de) and all German Subcultures
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2-de.htm";
                    }

                    else if (_culture.StartsWith("es-ES"))
                    {
                        // Spanish (es-ES)
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2-es-ES.htm";
                    }

                    else if (_culture.StartsWith("fr"))
                    {
                        // French (fr) and all French Subcultures
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2-fr.htm";
                    }

                    else if (_culture.StartsWith("it"))
                    {
                        // Italian (it) and all Italian Subcultures
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2-it.htm";
                    }

                    else if (_culture.StartsWith("ja"))
                    {
                        // Japanese (ja) and all Japanese Subcultures
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2-ja.htm";
                    }

                    else if (_culture.StartsWith("ko"))
                    {
                        // Korean (ko) and all Korean Subcultures
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2-ko.htm";
                    }

                    else if (_culture.StartsWith("pt-BR"))
                    {
                        // Brazilian Portuguese (pt-BR)
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2-pt-BR.htm";
                    }

                    else if (_culture.StartsWith("zh-CN"))
                    {
                        // Simplified Chinese (zh-CN)
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2-zh-CN.htm";
                    }
                    else
                    {
                        // Otherwise show English
                        return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2.htm";
                    }
                }
                catch (Exception )
                {
                    // Otherwise show English
                    return "pack://siteoforigin:,,,/Documentation/Content/Production/EVREREN_Auth_App_Windows_6.2.htm";
                }

            }
    }
}
