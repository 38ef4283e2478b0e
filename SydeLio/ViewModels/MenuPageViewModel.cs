/*
 * Exposes brand settings from the build definitions to the menu page: either the brand text or the
 * brand image is flagged visible, never both.
 */
using SydeLio.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using static SydeLio.Utils.Definitions.BuildDef;

namespace SydeLio.ViewModels
{
    public class MenuPageViewModel : SimpleBaseViewModel
    {
        public string MenuBrandName { get; set; } = BrandName;
        public bool IsBrandText { get; set; } = IsBrandTextVisible;
        public string BrandSvgSource { get; set; } = BrandImgWhiteSource;
        /// <summary>
        /// Always the opposite of IsBrandText, so exactly one of the two brand elements is flagged
        /// visible.
        /// </summary>
        public bool IsBrandSvg => !IsBrandText;
    }

}
