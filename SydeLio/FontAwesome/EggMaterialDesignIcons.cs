/*
 * Maps icon names to glyph strings. Each value is one code point written with a \U escape above
 * U+FFFF, so C# stores it as a surrogate pair and its Length is 2.
 */
namespace FontAwesome
{

    /// <summary>
    /// MaterialDesignIcons Mapping
    /// </summary>
    public static class MaterialDesignIcons
    {
        public const string CellphoneDownArrowResize = "\U000F0001";

        public const string DeleteChartOutline = "\U000F0002";

        public const string DeleteZeroOutline = "\U000F0003";

        public const string SpeedometerResize = "\U000F0004";

        public const string FileCertificate = "\U000F1186";
    }
}
