// Stand-in for Xamarin.CommunityToolkit's Expander (not served here): a layout of a Header and a
// Content; the Content is shown only while IsExpanded, and tapping the Header toggles IsExpanded.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
            propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).Replace((View)o, (View)n, 0));

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).Replace((View)o, (View)n, ((Expander)b).Header == null ? 0 : 1));

        private readonly TapGestureRecognizer headerTap;

        public Expander()
        {
            Spacing = 0;
            headerTap = new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) };
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private void Replace(View oldView, View newView, int index)
        {
            if (oldView != null)
            {
                Children.Remove(oldView);
                oldView.GestureRecognizers.Remove(headerTap);
            }
            if (newView != null)
            {
                Children.Insert(System.Math.Min(index, Children.Count), newView);
                if (newView == Header)
                {
                    newView.GestureRecognizers.Add(headerTap);
                }
            }
            UpdateContent();
        }

        private void UpdateContent()
        {
            if (Content != null)
            {
                Content.IsVisible = IsExpanded;
            }
        }
    }
}
