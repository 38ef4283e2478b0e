/*
 * Extension methods on HttpContent. ReadAsFileAsync streams a response body into a file, creating
 * its folder first and refusing to replace an existing file unless overwrite is set.
 * DeserializeJson reads the body as text, logs it and converts it with Json.NET.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;
using SydeLio.Utils.FileHandlers;

namespace SydeLio.Utils.Extensions.HttpContentExtensions
{
    public static class HttpContentExtension
    {
        public static Task ReadAsFileAsync(this HttpContent content, string fileFullPathDestination, bool overwrite)
        {
            string directoryName = System.IO.Path.GetDirectoryName(fileFullPathDestination);
            Log.Debug("creating directory " + directoryName);
            // The folder is created before the existence check, so it exists even if the method
            // then throws.
            Directory.CreateDirectory(directoryName);

            if (!overwrite && System.IO.File.Exists(fileFullPathDestination))
            {
                throw new InvalidOperationException(string.Format("File {0} already exists.", fileFullPathDestination));
            }
            else if (System.IO.File.Exists(fileFullPathDestination))
            {
                Log.Debug("File " + fileFullPathDestination + " already exist, overwriting file");
            }

                // Create a FileStream for the file so it can be written to.
            FileStream fileStream = null;

            try
            {
                // FileMode.Create truncates an existing file, and FileShare.None blocks other
                // opens until the stream is closed.
                fileStream = new System.IO.FileStream(fileFullPathDestination, FileMode.Create, FileAccess.Write, FileShare.None);

                // Asynchronously copy the contents of the upload file to the file stream.
                return content.CopyToAsync(fileStream).ContinueWith(
                copyTask =>
                {
                    // The continuation closes the file whether the copy succeeded, failed or was
                    // cancelled. Returning copyTask and unwrapping it passes that outcome on to
                    // the caller.
                    fileStream.Close();
                    return copyTask;
                }).Unwrap();
            }
            catch (Exception e)
            {
                // This catch sees only synchronous failures, such as opening the file or starting
                // the copy. Errors during the copy surface through the returned task.
                Log.Debug("Copy file excetion " + e.Message);
                if (fileStream != null)
                {
                    fileStream.Close();
                }

                throw;
            }
        }
        public static async Task<T> DeserializeJson<T>(
                    this HttpContent content)
        {
            string jsonData = await content.ReadAsStringAsync();

            Log.Debug("Received Http Content " + jsonData);

            // A body of "null" gives default(T), and malformed JSON throws a JsonException to the
            // caller.
            T obj = JsonConvert.DeserializeObject<T>(jsonData);

            return obj;
        }
    }
}
