// Stand-in for UnityEngine.Localization.Locale and LocaleIdentifier (Localization package): a language by its code.
using System;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code)
        {
            Code = code;
        }

        public string Code { get; }

        public bool Equals(LocaleIdentifier other) => string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
    }

    // A plain class (not an Object), so EngineLoop.Reset never makes a locale "null".
    public class Locale
    {
        public Locale(LocaleIdentifier identifier)
        {
            Identifier = identifier;
        }

        public LocaleIdentifier Identifier { get; }
    }
}
