namespace PRILALIO.SDK.Util
{
    using PRILALIO.SDK.Contracts.Attributes;
    using PRILALIO.SDK.Contracts.Enums;
    using System;
    using System.Reflection;

    // Parse ISO codes!
    //     Language --> https://en.wikipedia.org/wiki/IETF_language_tag
    //     Country --> https://en.wikipedia.org/wiki/ISO_3166

    public static class IsoExtensionMethods
    {
        public static string ToIetfTagLanguageString(this Language? language)
        {
            // A null language gives null rather than a tag string.
            if (language == null)
                return null;

            return language.Value.ToIetfTagLanguageString();
        }

        public static string ToIetfTagLanguageString(this Language language)
        {
            // Uses the LanguageAttribute string when the enum field has one, otherwise the enum
            // name. An undefined numeric value has no field, so its number is returned as text.
            return typeof(Language)?.GetField(language.ToString())?.GetCustomAttribute<LanguageAttribute>(false)?.LanguageString ?? language.ToString();
        }

        /// <summary>
        /// Returns the language for a specified IETF tag
        /// </summary>
        /// <param name="IETFTag">The IETF language tag</param>
        /// <returns>The language, or Undefined if the code isn't valid or defined</returns>
        public static Language GetLanguage(this string IETFTag)
        {
            // IETF tags use hyphens, which enum names cannot contain, so "en-US" is looked up as
            // "en_US". Matching is case-sensitive, and numeric strings also parse. Null or
            // unmatched input gives Undefined.
            if (Enum.TryParse(IETFTag?.Replace('-', '_'), out Language lang))
            {
                return lang;
            }

            return Language.Undefined;
        }

        /// <summary>
        /// Returns the country for a specified ISO 3166 alpha-2 code
        /// </summary>
        /// <param name="iso31661alpha2code">The country's ISO 3166 alpha-2 code. e.g. GB, US</param>
        /// <returns>The country, or Undefined if the code isn't valid or defined</returns>
        public static Country GetCountry(this string iso31661alpha2code)
        {
            // Matching is case-sensitive and also accepts numeric strings. Null or unmatched input
            // gives Undefined.
            if (Enum.TryParse(iso31661alpha2code, out Country gender))
            {
                return gender;
            }

            return Country.Undefined;
        }

    }
}
