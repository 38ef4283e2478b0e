// Stand-in for FFImageLoading (package Xamarin.FFImageLoading, not served here): the image service
// the app uses to preload embedded images. "resource://Name[?assembly=Asm]" names a manifest
// resource; preloading reads it into the service's memory cache and fails when it does not exist.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FFImageLoading.Work;

[assembly: InternalsVisibleTo("FFImageLoading.Forms")]
[assembly: InternalsVisibleTo("FFImageLoading.Svg.Forms")]

namespace FFImageLoading
{
    public interface IImageService
    {
        TaskParameter LoadEmbeddedResource(string resourceUri);
    }

    public class ImageService : IImageService
    {
        public static IImageService Instance { get; } = new ImageService();

        internal static readonly ConcurrentDictionary<string, byte[]> MemoryCache = new ConcurrentDictionary<string, byte[]>();

        public TaskParameter LoadEmbeddedResource(string resourceUri) => new TaskParameter(resourceUri);
    }

    internal static class EmbeddedResource
    {
        public const string Scheme = "resource://";

        public static bool IsResourceUri(string uri) => uri != null && uri.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase);

        /// <summary>Opens the resource named by the uri, or returns null when there is none.</summary>
        public static Stream Open(string uri)
        {
            if (!IsResourceUri(uri))
            {
                return null;
            }
            if (ImageService.MemoryCache.TryGetValue(uri, out byte[] cached))
            {
                return new MemoryStream(cached, false);
            }
            string[] parts = uri.Substring(Scheme.Length).Split('?', 2);
            string name = parts[0];
            string assemblyName = parts.Length > 1
                ? parts[1].Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2 && p[0] == "assembly").Select(p => Uri.UnescapeDataString(p[1])).FirstOrDefault()
                : null;
            var candidates = assemblyName != null
                ? new[] { AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? Assembly.Load(assemblyName) }
                : new[] { Assembly.GetEntryAssembly() }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            foreach (var assembly in candidates.Where(a => a != null))
            {
                if (assembly.GetManifestResourceNames().Contains(name))
                {
                    return assembly.GetManifestResourceStream(name);
                }
            }
            return null;
        }
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        public TaskParameter(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>Loads the image into the memory cache without showing it.</summary>
        public async Task PreloadAsync()
        {
            using (Stream stream = EmbeddedResource.Open(Path))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Embedded resource not found: " + Path);
                }
                var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                ImageService.MemoryCache[Path] = buffer.ToArray();
            }
        }
    }
}

namespace FFImageLoading.Transformations
{
    // The app imports this namespace without using anything from it.
    internal static class NamespaceMarker { }
}
