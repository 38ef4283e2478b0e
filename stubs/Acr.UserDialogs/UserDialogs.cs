// Stand-in for Acr.UserDialogs (not served here): the dialogs SydeLio opens are shown on the text screen
// (TextScreen); confirms, prompts, action sheets and async alerts wait for the typed answer.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum InputType { Default, Password }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public string Placeholder { get; set; }
        public int? MaxLength { get; set; }
        public InputType InputType { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        void ShowLoading(string title = null);
        void HideLoading();
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new TextUserDialogs();

        /// <summary>Takes the (stand-in) activity; the text screen needs nothing from it.</summary>
        public static void Init(object activity)
        {
            Instance = new TextUserDialogs();
        }
    }

    class Closer : IDisposable
    {
        readonly Action close;
        public Closer(Action close = null) { this.close = close; }
        public void Dispose() => close?.Invoke();
    }

    class TextUserDialogs : IUserDialogs
    {
        string loading;

        static string Head(string kind, string title, string message) =>
            $"[{kind}]" + (string.IsNullOrEmpty(title) ? "" : " " + title) + (string.IsNullOrEmpty(message) ? "" : "\n" + message);

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            TextScreen.Show(Head("alert", title, message) + $"\n  ({okText ?? "OK"})");
            return new Closer();
        }

        public async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            await TextScreen.AskAsync(Head("alert", title, message) + $"\n  press Enter for {okText ?? "OK"}", cancelToken ?? default);
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            Answer();
            return new Closer();

            async void Answer()
            {
                var ok = await ConfirmAsync(config.Message, config.Title, config.OkText, config.CancelText);
                config.OnAction?.Invoke(ok);
            }
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            okText = okText ?? "OK";
            cancelText = cancelText ?? "Cancel";
            var answer = await TextScreen.AskAsync(Head("confirm", title, message) + $"\n  1) {okText}  2) {cancelText}", cancelToken ?? default);
            return answer == "1" || string.Equals(answer, okText, StringComparison.OrdinalIgnoreCase);
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var hint = string.IsNullOrEmpty(config.Placeholder) ? "" : $" ({config.Placeholder})";
            var answer = await TextScreen.AskAsync(Head("prompt", config.Title, config.Message)
                + $"\n  type the text{hint} for {config.OkText}, an empty line for {config.CancelText}", cancelToken ?? default);
            if (string.IsNullOrEmpty(answer))
                return new PromptResult(false, answer);
            if (config.MaxLength > 0 && answer.Length > config.MaxLength)
                answer = answer.Substring(0, config.MaxLength.Value);
            return new PromptResult(true, answer);
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null) =>
            PromptAsync(new PromptConfig { Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel", Placeholder = placeholder, InputType = inputType }, cancelToken);

        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var choices = (buttons ?? new string[0]).Concat(new[] { destructive, cancel }).Where(b => b != null).ToList();
            var answer = await TextScreen.AskAsync(Head("choose", title, null) + "\n" + string.Join("\n", choices.Select((b, i) => $"  {i + 1}) {b}")), cancelToken ?? default);
            if (int.TryParse(answer, out var n) && n >= 1 && n <= choices.Count)
                return choices[n - 1];
            return choices.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase)) ?? cancel;
        }

        public void ShowLoading(string title = null)
        {
            loading = title ?? "";
            TextScreen.Show($"[loading] {title}");
        }

        public void HideLoading()
        {
            if (loading == null)
                return;
            TextScreen.Show($"[loading done] {loading}");
            loading = null;
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            var dialog = new ProgressDialog { Title = title };
            if (show)
                dialog.Show();
            return dialog;
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            TextScreen.Show($"[toast] {title}");
            return new Closer();
        }
    }

    class ProgressDialog : IProgressDialog
    {
        string title;
        int percent;
        bool shown;

        public string Title { get => title; set { if (value != title) { title = value; Print(); } } }
        public int PercentComplete { get => percent; set { if (value != percent) { percent = value; Print(); } } }

        public void Show()
        {
            shown = true;
            Print();
        }

        void Print()
        {
            if (shown)
                TextScreen.Show($"[progress {percent}%] {title?.Trim()}");
        }

        public void Dispose()
        {
            if (!shown)
                return;
            shown = false;
            TextScreen.Show($"[progress closed] {title?.Trim()}");
        }
    }
}
