// Stand-in for the Android platform's page host (Xamarin.Forms.Platform.Android.Platform and PopupManager): keeps
// which pages are on screen and sends them Appearing/Disappearing as renderers would, and holds the alerts, action
// sheets and prompts pages open until they are answered. The launcher's text screen draws and answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public enum PopupKind { Alert, ActionSheet, Prompt }

    /// <summary>A dialog a page opened (DisplayAlert, DisplayActionSheet, DisplayPromptAsync).</summary>
    public class Popup
    {
        readonly Action<string> complete;
        internal Platform Owner;

        internal Popup(PopupKind kind, string title, string message, IEnumerable<string> buttons, Action<string> complete)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
            this.complete = complete;
        }

        public PopupKind Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public string Placeholder { get; internal set; }
        public string Cancel { get; internal set; }

        /// <summary>Closes the dialog: an alert or action sheet with the text of the button pressed, a prompt with the
        /// text typed (its cancel button or null cancels).</summary>
        public void Answer(string answer)
        {
            Owner?.Remove(this);
            complete(answer);
        }
    }

    public class Platform : IDisposable
    {
        readonly Application application;
        readonly List<Page> shown = new List<Page>();
        readonly List<Popup> popups = new List<Popup>();
        bool disposed;

        internal Platform(Application application)
        {
            this.application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                Add(new Popup(PopupKind.Alert, args.Title, args.Message, new[] { args.Accept, args.Cancel },
                    a => args.SetResult(a != null && a == args.Accept)) { Cancel = args.Cancel });
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Append(args.Cancel);
                Add(new Popup(PopupKind.ActionSheet, args.Title, null, buttons, a => args.SetResult(a ?? args.Cancel)) { Cancel = args.Cancel });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
            {
                Add(new Popup(PopupKind.Prompt, args.Title, args.Message, new[] { args.Accept, args.Cancel },
                    a => args.SetResult(a == args.Cancel ? null : a)) { Placeholder = args.Placeholder, Cancel = args.Cancel });
            });
            MessagingCenter.Subscribe<Page, bool>(this, Page.BusySetSignalName, (page, busy) => BusyCount = Math.Max(0, BusyCount + (busy ? 1 : -1)));
            Looper.MainLooper.AddIdleHandler(() =>
            {
                if (!disposed)
                    UpdateShownPages();
                return !disposed;
            });
        }

        public Page Page { get; private set; }
        public int BusyCount { get; private set; }

        /// <summary>Open dialogs, the newest last.</summary>
        public IReadOnlyList<Popup> Popups { get { lock (popups) return popups.ToList(); } }

        /// <summary>The pages on screen, outermost first (a flyout page, its menu and its detail, a navigation page and its current page...).</summary>
        public IReadOnlyList<Page> ShownPages => Shown().ToList();

        /// <summary>The page whose content fills the screen.</summary>
        public Page CurrentPage
        {
            get
            {
                var pages = Shown().ToList();
                var flyout = pages.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
                return flyout != null ? Innermost(flyout.Flyout) : pages.LastOrDefault();
            }
        }

        static Page Innermost(Page page) => page switch
        {
            NavigationPage n when n.CurrentPage != null => Innermost(n.CurrentPage),
            MultiPage<Page> m when m.CurrentPage != null => Innermost(m.CurrentPage),
            FlyoutPage f when f.Detail != null => Innermost(f.Detail),
            _ => page
        };

        internal void SetPage(Page page)
        {
            Page = page;
            UpdateShownPages();
        }

        void Add(Popup popup)
        {
            popup.Owner = this;
            lock (popups)
                popups.Add(popup);
        }

        internal void Remove(Popup popup)
        {
            lock (popups)
                popups.Remove(popup);
        }

        IEnumerable<Page> Shown()
        {
            var modals = application.NavigationProxy.ModalStack;
            var root = modals.Count > 0 ? modals[modals.Count - 1] : Page;
            return root == null ? Enumerable.Empty<Page>() : Shown(root);
        }

        static IEnumerable<Page> Shown(Page page)
        {
            yield return page;
            IEnumerable<Page> inner = page switch
            {
                // The drawer's menu page is attached with the detail, open or not.
                FlyoutPage f => (f.Flyout == null ? Enumerable.Empty<Page>() : Shown(f.Flyout)).Concat(f.Detail == null ? Enumerable.Empty<Page>() : Shown(f.Detail)),
                NavigationPage n when n.CurrentPage != null => Shown(n.CurrentPage),
                MultiPage<Page> m when m.CurrentPage != null => Shown(m.CurrentPage),
                _ => Enumerable.Empty<Page>()
            };
            foreach (var p in inner)
                yield return p;
        }

        /// <summary>Sends Disappearing to pages that left the screen and Appearing to pages that came on it.</summary>
        public void UpdateShownPages()
        {
            var now = Shown().ToList();
            foreach (var page in shown.Where(p => !now.Contains(p)).Reverse().ToList())
                page.SendDisappearing();
            var added = now.Where(p => !shown.Contains(p)).ToList();
            shown.Clear();
            shown.AddRange(now);
            foreach (var page in added)
            {
                // As a renderer does once the page's native view exists: dialogs the page asked for can show now.
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
        }

        internal bool HandleBackPressed()
        {
            var drawer = Shown().OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented && f.FlyoutLayoutBehavior != FlyoutLayoutBehavior.Split);
            if (drawer != null)
            {
                drawer.IsPresented = false;
                return true;
            }
            var modals = application.NavigationProxy.ModalStack;
            var root = modals.Count > 0 ? modals[modals.Count - 1] : Page;
            return root?.SendBackButtonPressed() ?? false;
        }

        public void Dispose()
        {
            disposed = true;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, bool>(this, Page.BusySetSignalName);
            foreach (var page in shown.AsEnumerable().Reverse())
                page.SendDisappearing();
            shown.Clear();
        }
    }
}
