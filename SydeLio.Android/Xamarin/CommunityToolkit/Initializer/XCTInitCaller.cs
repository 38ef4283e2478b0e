/*
 * Wraps Xamarin Community Toolkit initialization in a single CallInit method.
 */
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit() => XCT.Init();
    }
}
