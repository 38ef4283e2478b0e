// The start command: the stand-in phone with SydeLio installed. It launches the app's main activity, shows the
// screen as text and reads commands (see CommandInterpreter.Help) from the console until "quit".
using System;

namespace SydeLio.Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The server replacements on this machine (README).
            foreach (var name in new[] { "SYDELIO_API_URL", "SYDELIO_GRAPHHOPPER_URL" })
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
                    Environment.SetEnvironmentVariable(name, "http://127.0.0.1:5180");
            // The e-bike display stand-in, in radio range (SYDELIO_DISPLAY=off leaves it out).
            if (Environment.GetEnvironmentVariable("SYDELIO_DISPLAY") != "off")
                BikeDisplay.BikeDisplayStandIn.Register();
            var phone = CommandInterpreter.Start();
            Console.Write(phone.Execute("show"));
            Console.WriteLine("(type help for the commands)");
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                Console.Write(phone.Execute(line));
            }
            if (!phone.Closed)
                Console.Write(phone.Execute("quit"));
            return 0;
        }
    }
}
