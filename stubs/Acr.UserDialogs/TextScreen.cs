// Stand-in for the phone's screen as Acr.UserDialogs (and the other phone stand-ins) use it: dialogs are
// printed to Output and answers are read, one line each, from Input. The launcher and tests replace both.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class TextScreen
    {
        static TextWriter output;
        static TextReader input;
        static readonly SemaphoreSlim asking = new SemaphoreSlim(1, 1);
        static readonly object printing = new object();
        static int waiting;

        /// <summary>Where dialogs are printed; Console.Out unless set.</summary>
        public static TextWriter Output { get => output ?? Console.Out; set => output = value; }

        /// <summary>Where typed answers come from, one line each; Console.In unless set. End of input answers "cancel".</summary>
        public static TextReader Input { get => input ?? Console.In; set => input = value; }

        /// <summary>Number of dialogs waiting for a typed answer.</summary>
        public static int Waiting => waiting;

        public static void Show(string text)
        {
            lock (printing)
            {
                Output.WriteLine(text);
                Output.Flush();
            }
        }

        /// <summary>Prints the question and waits for one line of Input (null at its end). Questions are asked one at a time.</summary>
        public static async Task<string> AskAsync(string question, CancellationToken cancelToken = default)
        {
            Interlocked.Increment(ref waiting);
            try
            {
                await asking.WaitAsync(cancelToken);
                try
                {
                    lock (printing)
                    {
                        Output.WriteLine(question);
                        Output.Flush();
                    }
                    var reader = Input;
                    var line = Task.Run(() => reader.ReadLine());
                    await Task.WhenAny(line, Task.Delay(Timeout.Infinite, cancelToken));
                    cancelToken.ThrowIfCancellationRequested();
                    return (await line)?.Trim();
                }
                finally
                {
                    asking.Release();
                }
            }
            finally
            {
                Interlocked.Decrement(ref waiting);
            }
        }
    }
}
