using SydeLio.Utils.Helpers;
using Xunit;

namespace SydeLio.Tests
{
    public class ApiFormatterTests
    {
        [Fact]
        public void ApiErrorsAreListedPerFieldAndOtherRepliesPassUnchanged()
        {
            var text = ApiFormatter.FormatApiErrors("{\"email\":[\"taken\",\"invalid\"],\"detail\":\"x\"}");
            Assert.Equal("email:\n\t- taken\n\t- invalid\n\ndetail:\n\n", text.Replace("\r", ""));
            Assert.Equal("Bad Gateway", ApiFormatter.FormatApiErrors("Bad Gateway"));
        }
    }
}
