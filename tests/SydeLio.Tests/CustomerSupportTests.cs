using SydeLio.Languages;
using SydeLio.Utils;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class CustomerSupportTests
    {
        readonly AppFixture app;
        public CustomerSupportTests(AppFixture app) => this.app = app;

        string Enquiries => File.Exists(Path.Combine(app.ServerDataDir, "enquiries.json")) ? File.ReadAllText(Path.Combine(app.ServerDataDir, "enquiries.json")) : "";

        /// <summary>Fills in the form on the customer-support page and taps Send; returns what it showed.</summary>
        string Send(string subject, string expected)
        {
            if (app.Open("Customer support").Contains(AppResources.CustomerSupportAlertNotConnected))
                app.Do("answer OK");
            app.Do($"type {app.Num("Subject", "entry")} {subject}");
            app.Do($"type {app.Phone.Targets.First(t => t.Kind == "editor").Number} The display stays dark.");
            app.Do($"toggle {app.Num(AppResources.CustomerSupportAgree, "checkbox")}");
            return app.DoUntil("tap Send", expected);
        }

        [Fact]
        public void EnquiryIsSentWithTheAppsDetails()
        {
            app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            var screen = Send("Display does not start", AppResources.CustomerSupportToastEnquirySent);
            Assert.Contains(AppResources.CustomerSupportToastEnquirySent + " successfully", screen);
            Assert.Contains("\"subject\": \"[CustomerSupport] Display does not start\"", Enquiries);
            Assert.Contains("\"user\": \"" + AppFixture.Tester + "\"", Enquiries);
            Assert.Contains("The display stays dark.", Enquiries);
        }

        [Fact]
        public void UserWithoutUnlimitedReportsSendsOneEnquiryPerHour()
        {
            try
            {
                Assert.Contains("Login successfully", app.SignInAs("staff", "staff-pass-1"));
                StoredSettings.LastSentCustomerSupport = DateTime.UtcNow.AddMinutes(-59).Ticks;
                var screen = Send("Second question", AppResources.CustomerSupportAlertSubmitFrequency);
                Assert.Contains(AppResources.CustomerSupportAlertSubmitFrequency, screen);
                app.Do("answer OK");
                Assert.DoesNotContain("Second question", Enquiries);

                StoredSettings.LastSentCustomerSupport = DateTime.UtcNow.AddMinutes(-61).Ticks;
                Assert.Contains(AppResources.CustomerSupportToastEnquirySent + " successfully", app.DoUntil("tap Send", AppResources.CustomerSupportToastEnquirySent));
                Assert.Contains("Second question", Enquiries);
            }
            finally
            {
                app.SignOut();
            }
        }
    }
}
