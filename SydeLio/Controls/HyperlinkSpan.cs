/*
 * Makes an underlined blue span that opens its Url through the platform launcher when tapped. Url
 * holds the target and Text holds what is shown, so the two can differ.
 */
namespace SydeLio.Controls
{
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class HyperlinkSpan : Span
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(
                propertyName: nameof(Url),
                returnType: typeof(string),
                declaringType: typeof(HyperlinkSpan),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: null);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public HyperlinkSpan()
        {
            TextDecorations = TextDecorations.Underline;
            TextColor = Color.Blue;

            // Url is read when the span is tapped, so a binding that changes after construction
            // takes effect on the next tap.
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await Launcher.OpenAsync(Url))
            });
        }
    }

}
