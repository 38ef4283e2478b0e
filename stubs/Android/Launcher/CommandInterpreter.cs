// The stand-in phone's user: starts the app's launcher activity and takes typed commands (tap, type, pick, toggle,
// menu, back, answer, ...), one line at a time, returning what the screen then shows. The launcher reads them from
// the console; a program or a test can call Execute itself.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.BLE.Simulation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace SydeLio.Launcher
{
    public class CommandInterpreter
    {
        public const string Help =
@"Commands (a target is a number from the screen or a text on it, ""quoted"" when followed by a value):
  tap <target>             press a button, list row, toolbar item, tab or anything with a tap
  type <target> <text>     type into an entry (then the keyboard's done key)
  pick <target> <item>     choose an item (its text or number) in a picker
  toggle <target>          flip a switch or check box
  set <target> <value>     set a slider, stepper, date or time
  menu [item]              open the flyout menu (and tap one of its items)
  back                     the phone's back button
  refresh                  pull the list down to refresh
  answer <text>            answer the open dialog (a button's text, or the text a prompt asks for)
  notification [action]    tap the app's notification (or one of its actions)
  home | open              leave the app running in the background | open it again
  display off | on         switch the e-bike display off (the link is lost) | on again
  show                     show the screen again
  wait <seconds>           let the app run
  quit                     close the app";

        readonly Screen screen = new Screen();
        readonly MessageLog messages = new MessageLog();
        readonly AnswerQueue answers = new AnswerQueue();
        bool launched;

        /// <summary>True once the app's last activity is destroyed.</summary>
        public bool Closed => launched && ActivityThread.Activities.Count == 0;

        /// <summary>What the last render numbered.</summary>
        public System.Collections.Generic.IReadOnlyList<Target> Targets => screen.Targets;

        /// <summary>Installs and starts the head's [Activity(MainLauncher = true)] class.</summary>
        public static CommandInterpreter Start()
        {
            var name = typeof(CommandInterpreter).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "HeadAssembly").Value;
            var head = Assembly.Load(name);
            return Start(head.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        }

        public static CommandInterpreter Start(Type activityType)
        {
            var phone = new CommandInterpreter();
            TextScreen.Output = phone.messages;
            TextScreen.Input = phone.answers;
            Looper.UncaughtExceptionHandler = e => phone.messages.WriteLine($"FATAL EXCEPTION: main\n{e}");
            var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (File.Exists(manifest))
                ActivityThread.Install(manifest);
            ActivityThread.StartMainThread();
            ActivityThread.LaunchApp(activityType);
            phone.launched = true;
            phone.Settle();
            return phone;
        }

        static Platform Platform => (ActivityThread.TopActivity as FormsAppCompatActivity)?.Platform;

        /// <summary>Lets the main thread finish what the last command started (at most a few seconds).</summary>
        void Settle()
        {
            var until = DateTime.UtcNow.AddSeconds(3);
            do
                Thread.Sleep(50);
            while (!Looper.MainLooper.IsIdle(200) && DateTime.UtcNow < until);
        }

        /// <summary>Runs one command line and returns what happened and what the screen shows then.</summary>
        public string Execute(string line)
        {
            var output = new StringBuilder();
            line = line?.Trim() ?? "";
            var space = line.IndexOf(' ');
            var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                var said = Run(command, rest);
                if (said != null)
                    output.AppendLine(said);
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException t ? t.InnerException : e;
                output.AppendLine(error is CommandError ? $"! {error.Message}" : $"! {error}");
            }
            if (command != "help" && command != "")
                Settle();
            output.Append(messages.Take());
            output.Append(Closed ? $"(the app is closed{string.Concat(ActivityThread.RunningServices.Select(s => $"; {s.GetType().Name} still runs"))})\n" : ActivityThread.RunOnMainThread(Draw));
            return output.ToString();
        }

        string Run(string command, string rest)
        {
            switch (command)
            {
                case "":
                case "show":
                    return null;
                case "help":
                    return Help;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest == "" ? "1" : rest, CultureInfo.InvariantCulture)));
                    return null;
                case "back":
                    ActivityThread.PressBack();
                    return null;
                case "home":
                    ActivityThread.MoveTaskToBack();
                    return null;
                case "open":
                    ActivityThread.MoveTaskToFront();
                    return null;
                case "quit":
                    Quit();
                    return null;
                case "answer":
                    return Answer(rest);
                case "display":
                    return SwitchDisplay(rest);
                case "refresh":
                    return OnMain(() =>
                    {
                        Draw();
                        if (screen.Refresh == null)
                            return "(nothing to refresh here)";
                        screen.Refresh();
                        return null;
                    });
                case "notification":
                    return OnMain(() => Notification(rest));
                case "menu":
                    OnMain(() =>
                    {
                        var flyout = Platform?.ShownPages.OfType<FlyoutPage>().FirstOrDefault() ?? throw new CommandError("This page has no menu");
                        flyout.IsPresented = true;
                        return null;
                    });
                    if (rest == "")
                        return null;
                    Settle();
                    ActivityThread.RunOnMainThread(Draw);
                    return Run("tap", rest);
            }
            var (target, value) = command == "tap" || command == "toggle" ? (rest.Trim('"'), "") : Split(rest);
            return OnMain(() =>
            {
                var screenNow = screen.Targets.Count == 0 ? Draw() : null;
                var t = Find(target);
                switch (command)
                {
                    case "tap":
                        if (t.Tap == null)
                            return $"({t.Kind} {t.Number} does nothing when tapped)";
                        t.Tap();
                        return null;
                    case "toggle":
                        switch (t.Element)
                        {
                            case Switch s: s.IsToggled = !s.IsToggled; return null;
                            case CheckBox c: c.IsChecked = !c.IsChecked; return null;
                            case SwitchCell c: c.On = !c.On; return null;
                        }
                        break;
                    case "type":
                        return Type(t.Element, value);
                    case "set":
                        switch (t.Element)
                        {
                            case Slider s: s.Value = double.Parse(value, CultureInfo.InvariantCulture); return null;
                            case Stepper s: s.Value = double.Parse(value, CultureInfo.InvariantCulture); return null;
                            case DatePicker d: d.Date = DateTime.Parse(value, CultureInfo.InvariantCulture); return null;
                            case TimePicker p: p.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture); return null;
                            default: return Type(t.Element, value);
                        }
                    case "pick":
                        if (t.Element is Picker picker)
                        {
                            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase)));
                            if (index < 0 && int.TryParse(value, out var n) && n >= 1 && n <= picker.Items.Count)
                                index = n - 1;
                            if (index < 0)
                                return $"(no item \"{value}\" in the picker)";
                            picker.SelectedIndex = index;
                            return null;
                        }
                        break;
                    default:
                        return $"(unknown command \"{command}\"; try help)";
                }
                return $"(can't {command} {t.Kind} {t.Number})";
            });
        }

        static string OnMain(Func<string> action) => ActivityThread.RunOnMainThread(action);

        static (string target, string value) Split(string rest)
        {
            if (rest.StartsWith("\""))
            {
                var end = rest.IndexOf('"', 1);
                if (end > 0)
                    return (rest.Substring(1, end - 1), rest.Substring(end + 1).Trim());
            }
            var space = rest.IndexOf(' ');
            return space < 0 ? (rest, "") : (rest.Substring(0, space), rest.Substring(space + 1).Trim());
        }

        Target Find(string spec)
        {
            var targets = screen.Targets;
            if (int.TryParse(spec, out var n))
                return n >= 1 && n <= targets.Count ? targets[n - 1] : throw new CommandError($"No {n} on the screen");
            static string Clean(string s) => s.EndsWith(" *") ? s.Substring(0, s.Length - 2) : s;
            return targets.FirstOrDefault(t => string.Equals(Clean(t.Text), spec, StringComparison.OrdinalIgnoreCase))
                ?? targets.FirstOrDefault(t => t.Text.IndexOf(spec, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new CommandError($"No \"{spec}\" on the screen");
        }

        // Typing: the field gets the focus, the text changes, the keyboard's done key completes and leaves the field.
        static string Type(Element element, string value)
        {
            var focus = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            switch (element)
            {
                case InputView input:
                    ((IElementController)input).SetValueFromRenderer(focus, true);
                    input.Text = value;
                    if (input is Entry entry)
                        entry.SendCompleted();
                    else if (input is Editor editor)
                        editor.SendCompleted();
                    else if (input is SearchBar search)
                        search.OnSearchButtonPressed();
                    ((IElementController)input).SetValueFromRenderer(focus, false);
                    return null;
                case EntryCell cell:
                    cell.Text = value;
                    cell.SendCompleted();
                    return null;
                case dotMorten.Xamarin.Forms.AutoSuggestBox suggest:
                    suggest.TypeText(value);
                    suggest.SubmitQuery();
                    return null;
            }
            return "(nothing to type into there)";
        }

        string Answer(string text)
        {
            var popup = Platform?.Popups.LastOrDefault();
            if (popup != null)
            {
                string choice = text;
                if (popup.Kind != PopupKind.Prompt)
                {
                    choice = popup.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase))
                        ?? (int.TryParse(text, out var n) && n >= 1 && n <= popup.Buttons.Count ? popup.Buttons[n - 1] : null)
                        ?? popup.Buttons.FirstOrDefault(b => b.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (choice == null)
                        return $"(the dialog has no \"{text}\")";
                }
                ActivityThread.RunOnMainThread(() => popup.Answer(choice));
                return null;
            }
            if (TextScreen.Waiting > 0)
            {
                answers.Add(text);
                return null;
            }
            return "(no dialog is open)";
        }

        // The rider's power button on the display stand-ins: off drops the link and stops the advertising, on advertises again.
        static string SwitchDisplay(string state)
        {
            if (state != "off" && state != "on")
                throw new CommandError("display off or display on");
            var displays = SimulatedRadio.Peripherals.OfType<BikeDisplay.BikeDisplayStandIn>().ToList();
            if (displays.Count == 0)
                throw new CommandError("No display in range");
            foreach (var display in displays)
            {
                display.Available = state == "on";
                if (!display.Available && display.IsConnected)
                    display.DropLink("Display switched off");
            }
            return null;
        }

        static NotificationManager Notifications => (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);

        static string Notification(string action)
        {
            var notification = Notifications.GetActiveNotifications().LastOrDefault()?.Notification ?? throw new CommandError("No notification");
            if (action == "")
                notification.ContentIntent?.Send();
            else
                (notification.Actions.FirstOrDefault(a => string.Equals(a.Title, action, StringComparison.OrdinalIgnoreCase))
                    ?? throw new CommandError($"The notification has no \"{action}\"")).ActionIntent.Send();
            return null;
        }

        void Quit()
        {
            ActivityThread.RunOnMainThread(() => { foreach (var activity in ActivityThread.Activities.Reverse()) activity.Finish(); });
            var until = DateTime.UtcNow.AddSeconds(10);
            while ((ActivityThread.Activities.Count > 0 || !Looper.MainLooper.IsIdle(200)) && DateTime.UtcNow < until)
                Thread.Sleep(50);
            answers.Close();
        }

        string Draw()
        {
            var platform = Platform;
            var output = new StringBuilder(screen.Render(platform));
            foreach (var popup in platform?.Popups ?? new Popup[0])
            {
                output.AppendLine($"-- {popup.Kind.ToString().ToLowerInvariant()}: {popup.Title} --");
                if (!string.IsNullOrEmpty(popup.Message))
                    output.AppendLine(popup.Message);
                output.AppendLine(popup.Kind == PopupKind.Prompt ? $"answer <text> ({popup.Placeholder}) or answer {popup.Cancel}" : "answer " + string.Join(" | ", popup.Buttons));
            }
            if (TextScreen.Waiting > 0)
                output.AppendLine("(a dialog waits for your answer)");
            foreach (var shown in Notifications.GetActiveNotifications())
            {
                var n = shown.Notification;
                output.AppendLine($"(notification) {n.Extras.GetString(Android.App.Notification.ExtraTitle)}: {n.Extras.GetString(Android.App.Notification.ExtraText)}"
                    + (n.Actions.Length > 0 ? $" [{string.Join("] [", n.Actions.Select(a => a.Title))}]" : ""));
            }
            return output.ToString();
        }

        class CommandError : Exception
        {
            public CommandError(string message) : base(message) { }
        }

        // Dialog and toast texts (and crash reports) gathered until the next screen.
        class MessageLog : TextWriter
        {
            readonly StringBuilder text = new StringBuilder();

            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) { lock (text) text.Append(value); }
            public override void Write(string value) { lock (text) text.Append(value); }

            public string Take()
            {
                lock (text)
                {
                    var s = text.ToString();
                    text.Clear();
                    return s;
                }
            }
        }

        // The answers typed for Acr.UserDialogs' dialogs, read one line each.
        class AnswerQueue : TextReader
        {
            readonly BlockingCollection<string> lines = new BlockingCollection<string>();

            public void Add(string line) => lines.Add(line);
            public override void Close() => lines.CompleteAdding();

            public override string ReadLine()
            {
                try
                {
                    return lines.Take();
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }
    }
}
