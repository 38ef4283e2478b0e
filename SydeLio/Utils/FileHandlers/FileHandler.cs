/*
 * Resolves paths under the user's documents folder, opens local files and embedded resources as
 * streams, parses XML with external resolution turned off, and extracts a firmware zip into the
 * cache directory. The helpers do not depend on each other. Most failures are logged and returned
 * as null or empty results instead of being thrown, so callers must check what they get back.
 * UnzipNrfFirmware hands back open file streams, and the caller must close them.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using SydeLio.Utils.Extensions;
using System.Xml;
using System.Reflection;
using SydeLio.Models;
using System.IO.Compression;
using System.Linq;

namespace SydeLio.Utils.FileHandlers
{
    public static class FileHandler
    {
        /// <summary>
        /// Base folder for relative paths. It is public, static and writable, so any code can
        /// change it.
        /// </summary>
        public static string AppFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public static string GetFullFilePath(string filePath)
        {
            if (filePath == null)
            {
                return null;
            }

            // Leading slashes are removed because Path.Combine returns a rooted second argument
            // unchanged. For example, "/cfg/a.xml" becomes AppFolder/cfg/a.xml.
            var fullFilePath = System.IO.Path.Combine(AppFolder, filePath.TrimStart('/'));
            Log.Debug("Got fullFilePath = " + fullFilePath);
            return fullFilePath;
        }

        public static Stream GetStreamFromSharedAssembly(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            // A resource id is the assembly name, a dot, and the file name. An assembly A and the
            // file x.xml give "A.x.xml". GetManifestResourceStream returns null when no resource
            // has that id.
            string resourceId = assembly?.GetName()?.Name + "." + filename;

            Log.Debug("Assembly resource to get: " + resourceId);

            Stream stream = assembly.GetManifestResourceStream(resourceId);

            return stream;
        }

        /// <summary>
        /// Logs each embedded resource name, which shows the exact id that
        /// GetStreamFromSharedAssembly expects.
        /// </summary>
        public static void PrintAllResources()
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            var resourceIds = assembly.GetManifestResourceNames();
            foreach (var res in resourceIds)
            {
                Log.Debug("found resource: " + res);
            }
        }

        public static Stream GetStream(string fileName)
        {
            // This is plain concatenation, not Path.Combine, so fileName must begin with a
            // separator.
            string path = AppFolder + fileName;
            FileStream stream = null;

            try
            {
                // FileShare.None blocks other openers until the caller disposes the stream. If
                // opening fails, the method returns null.
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (Exception e)
            {
                Log.Debug("Open file excetion " + e.Message);
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return stream;
        }

        public static XmlDocument GetXml(Stream stream)
        {
            XmlDocument xmlDoc = null;
            try
            {
                xmlDoc = new XmlDocument();
                // A null XmlResolver stops Load from fetching external DTDs or entities. If Load
                // throws, the new document object is still returned, not null.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(stream);
            }
            catch (Exception er)
            {
                Log.Debug("Error loading xml from stream: " + er.Message);
            }

            return xmlDoc;
        }

        public static XmlDocument GetXml(string filePath)
        {
            XmlDocument xmlDoc = null;
            try
            {
                Log.Debug("Get xml from path = " + filePath);
                xmlDoc = new XmlDocument();
                // Same resolver setting and error handling as the stream overload, but the
                // document is loaded from a path.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filePath);
            }
            catch (Exception er)
            {
                Log.Debug("Error loading xml from fileName: " + er.Message);
            }

            return xmlDoc;
        }

        public static (Stream dat, Stream zipped) UnzipNrfFirmware(string filePath)
        {
            Stream resultZipped = null;
            Stream resultDat = null;
            var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);

            try
            {
                using (FileStream zipToOpen = System.IO.File.Open(filePath, FileMode.Open))
                using (var archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
                {
                    // The folder is named after the archive file without its extension, and the
                    // trailing "/" lets entry names be appended directly.
                    var destinationDirectory = System.IO.Path.Combine(FileSystem.CacheDirectory, (fileName + "/").TrimStart('/'));

                    // Removing an earlier extraction with the same name keeps files left from a
                    // previous archive from being matched.
                    if (Directory.Exists(destinationDirectory))
                    {
                        Directory.Delete(destinationDirectory, true);
                    }

                    archive.ExtractToDirectory(destinationDirectory, overwriteFiles: true);

                    // Find expected files by extension
                    foreach (var file in archive.Entries)
                    {
                        // Entries match by substring anywhere in their path. When several entries
                        // match, the last one in entry order wins.
                        if (file.FullName.Contains(".bin"))
                        {
                            resultZipped = new FileStream(destinationDirectory + file.FullName, FileMode.Open, FileAccess.Read, FileShare.None);
                        }
                        else if (file.FullName.Contains(".dat"))
                        {
                            resultDat = new FileStream(destinationDirectory + file.FullName, FileMode.Open, FileAccess.Read, FileShare.None);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Log.Debug("Error extracing archive " + err.Message);
            }


            // Check if file was found, otherwise close open stream
            if (resultZipped == null || resultDat == null)
            {
                resultZipped?.Close();
                resultDat?.Close();
                return (null, null);
            }

            // The .dat stream (init packet) comes first in the tuple, then the .bin stream (image).
            return (resultDat, resultZipped);
        }

    }
}
