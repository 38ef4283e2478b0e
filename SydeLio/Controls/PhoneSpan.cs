/*
 * Makes a blue span that opens the device's phone dialer when tapped, using the span's own Text as
 * the number. PlacePhoneCall catches dialer errors and writes them to the log, so they do not
 * escape the gesture command.
 */
namespace SydeLio.Controls
{
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using SydeLio.Utils;

    public class PhoneSpan : Span
    {
        public PhoneSpan() 
        {
            TextColor = Color.Blue;

            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => PlacePhoneCall(Text))
            });
        }

        /// <summary>
        /// The specific exception types are caught before System.Exception, as C# requires. Each
        /// handler logs only the exception message.
        /// </summary>
        public void PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (System.ArgumentNullException anEx)
            {
                // Number was null or white space
                Log.Debug("ArgumentNullException " + anEx.Message, "", "", 0);
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                Log.Debug("FeatureNotSupportedException " + ex.Message, "", "", 0);
            }
            catch (System.Exception ex)
            {
                // Other error has occurred.
                Log.Debug("Exception " + ex.Message, "", "", 0);
            }
        }
    }

}
