namespace Tlumach.Base
{
    /// <summary>
    /// How the texts of a translation are processed: which escapes they may hold and which
    /// placeholder syntax they use.
    /// </summary>
    public enum TextFormat
    {
        /// <summary>Texts are used as written and hold no placeholders.</summary>
        None = 0,

        /// <summary>Backslash escapes and .NET composite formatting placeholders.</summary>
        DotNet,

        /// <summary>.NET composite formatting placeholders; backslashes are kept as written.</summary>
        DotNetNoEscaping,

        /// <summary>Backslash escapes and ICU message syntax, as in ARB files.</summary>
        Arb,

        /// <summary>ICU message syntax; backslashes are kept as written.</summary>
        ArbNoEscaping,
    }
}
