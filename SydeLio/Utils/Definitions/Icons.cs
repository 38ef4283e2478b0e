namespace SydeLio.Utils.Definitions
{
    /// <summary>
    /// Material Design icon glyphs used from code.
    /// </summary>
    public static class DefsMaterialDesign
    {
        public const string Iconlock = "\U000F033E";
        public const string IconLockOpen = "\U000F033F";
    }
}

namespace SydeLio.Utils
{
    /// <summary>
    /// Font Awesome glyphs used from code.
    /// </summary>
    public static class FontAwesomeIcon
    {
        public const string GasPump = "\uf52f";
    }
}
