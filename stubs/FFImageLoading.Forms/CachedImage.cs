// Stand-in for FFImageLoading.Forms (package Xamarin.FFImageLoading.Forms, not served here):
// CachedImage as a plain Xamarin.Forms View, and the converter that turns "resource://..." strings
// into an image source reading that embedded resource.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>An image read from an embedded resource named by "resource://Name[?assembly=Asm]".</summary>
    public class EmbeddedResourceImageSource : StreamImageSource
    {
        public EmbeddedResourceImageSource(string uri)
        {
            Uri = uri;
            Stream = token => Task.FromResult(EmbeddedResource.Open(uri));
        }

        public string Uri { get; }

        public override string ToString() => Uri;
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            if (EmbeddedResource.IsResourceUri(value))
            {
                return new EmbeddedResourceImageSource(value);
            }
            return System.Uri.TryCreate(value, UriKind.Absolute, out Uri uri) && uri.Scheme != "file"
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(value);
        }
    }

    public class CachedImage : View
    {
        // Declared as object, so a bound string reaches Resolve as it is and goes through ImageSourceConverter.
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(object), typeof(CachedImage),
            coerceValue: (b, v) => Resolve(v));

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder { get; set; }

        private static object Resolve(object value) => value switch
        {
            string text => new ImageSourceConverter().ConvertFromInvariantString(text),
            Uri uri => new ImageSourceConverter().ConvertFromInvariantString(uri.OriginalString),
            UriImageSource u when u.Uri != null && EmbeddedResource.IsResourceUri(u.Uri.OriginalString) => new EmbeddedResourceImageSource(u.Uri.OriginalString),
            _ => value as ImageSource,
        };
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(bool? enableFastRenderer = null) => IsInitialized = true;
    }
}
