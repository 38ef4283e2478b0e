/*
 * Makes a span of text that, when tapped, opens the platform email composer addressed to the
 * span's own text, with a bindable subject and an empty body. The tap command awaits SendEmail,
 * which writes failures to the log so they do not escape the gesture handler.
 */
namespace SydeLio.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using SydeLio.Utils;

    public class EmailSpan : Span
    {
        /// <summary>
        /// Because the default binding mode is TwoWay, a bound source also receives any value set
        /// on Subject.
        /// </summary>
        public static readonly BindableProperty SubjectProperty =
        BindableProperty.Create(
            propertyName: nameof(Subject),
            returnType: typeof(string),
            declaringType: typeof(EmailSpan),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: null);

        public string Subject
        {
            get { return (string)GetValue(SubjectProperty); }
            set { SetValue(SubjectProperty, value); }
        }

        public EmailSpan()
        {
            TextColor = Color.Blue;

            // The span's Text doubles as the recipient address, so the visible text must be a
            // usable address. Subject and Text are read when the span is tapped, not when it is
            // constructed.
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await SendEmail(Subject, "", Text))
            });
        }

        public async Task SendEmail(string subject, string body, string recipient)
        {
            try
            {
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = new List<string> { recipient }
                });
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                Log.Debug("FeatureNotSupportedException " + fbsEx.Message, "", "", 0);
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                Log.Debug("Exception " + ex.Message, "", "", 0);
            }
        }
    }

}
