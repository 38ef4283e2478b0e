/*
 * LogFile appends text lines to a log file in the app cache directory through one shared writer
 * that is opened on first use and wrapped for thread safety. Export closes that writer, renames
 * the live file to a timestamped copy, and hands the copy to the platform share sheet. It also
 * remembers the copy's path so that the next export deletes it first. Clear closes and deletes the
 * live file. After Export or Clear, the next write reopens the log in append mode, which creates a
 * new file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SydeLio.Utils.Definitions;
using SydeLio.Views;
using Xamarin.Essentials;

namespace SydeLio.Utils
{
    public static class Log
    {
        /// <summary>
        /// Builds an ISO-style timestamp with milliseconds and an offset suffix.
        /// </summary>
        private static string DateTimeUtc => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffzz");

        /// <summary>
        /// Splitting on both separator kinds handles Windows and Unix paths, so "C:\src\Log.cs"
        /// gives "Log.cs".
        /// </summary>
        private static string GetFileName(this string filePath) => filePath.Split(new[] { '\\', '/' }).LastOrDefault();

        public static void Debug(string message = "", [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            
        }

        public static void DebugIf(bool condition, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
           
        }

        public static void Info(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            
        }

        public static void Error(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
           
        }

        public static void Error(Exception error, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            
        }
    }

    public class LogFile
    {
        public static bool IsEnabled { get; set; } = true;
        private static string ExportedFilePath = null;

        private static string GetFilePath(string fileName = null)
        {
            // A null name selects the live log; any other name is placed beside it in the same
            // cache directory.
            var filename = fileName ?? MySettings.DB_FILE_NAME_LOG;
            return Path.Combine(FileSystem.CacheDirectory, filename);
        }

        private static TextWriter _writer;

        /// <summary>
        /// This getter never returns null. When no writer exists, it opens the file and creates it
        /// if missing, so the Close calls in Export and Clear leave a file behind for the Move or
        /// Delete that follows.
        /// </summary>
        private static TextWriter Writer
        {
            get
            {
                if (_writer == null)
                {
                    // Wrap output in thread safe writer:
                    _writer = new StreamWriter(File.Open(GetFilePath(null), FileMode.Append));
                    // Later writes go only through the synchronized wrapper, so concurrent
                    // WriteLine calls do not interleave.
                    _writer = TextWriter.Synchronized(_writer);
                }
                return _writer;
            }
        }

        public static void WriteLogToFile(string debugLine)
        {
            // When logging is disabled, lines are dropped and the file is not opened.
            if (!IsEnabled)
                return;

            Writer.WriteLine(debugLine);
        }

        public static async System.Threading.Tasks.Task Export()
        {
            DeleteExportedFile();
            Log.Debug("Exporting log file");

            // The file must be closed before File.Move, or the move can fail on a file that is
            // still open. Clearing the writer makes the next write create a new log file.
            Writer?.Close();
            _writer = null;
            
            // The second-resolution timestamp keeps the names of exports unique, for example
            // Log_SydeLio_240101T120000.txt.
            var now = DateTime.UtcNow.ToString("yyMMddTHHmmss");
            var newFilePath = GetFilePath($"Log_SydeLio_{now}.txt");

            File.Move(GetFilePath(null), newFilePath);

            // Once data is saved, share it (save log can be done with android Share functionality)
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "SydeLio Log",
                File = new ShareFile(newFilePath)
            });

            // The path is recorded only after sharing returns, so a failed Move or share leaves
            // nothing for DeleteExportedFile to remove.
            ExportedFilePath = newFilePath;
            Log.Debug("Exported log file, set to recreate");
        }

        public static void Clear()
        {
            Log.Debug("Deleting log file");
            Writer?.Close();

            File.Delete(GetFilePath(null));
            // Resetting after the delete makes the next write start a fresh file.
            _writer = null;
        }

        public static void DeleteExportedFile()
        {
            if (ExportedFilePath != null)
            {
                Log.Debug("Deleting already exported file " + ExportedFilePath);
                try
                {
                    File.Delete(ExportedFilePath);
                }
                catch (Exception ex)
                {
                    // A failed delete is logged and ignored, and the path is still cleared below,
                    // so it is not retried.
                    Log.Debug($"Deleting exported file fail {ex}");
                }

                ExportedFilePath = null;
            }
        }
    }
}
