// Stand-in for the Acr.UserDialogs package (the phone's own alert, confirm, prompt, action sheet
// and loading dialogs), which is not served here. Each dialog hands on, on the main thread, to
// Xamarin.Forms' DisplayAlert / DisplayActionSheet / DisplayPromptAsync of the page on screen (the
// app's top modal page or main page, then the current page of each container inside it); the
// callback forms call the config's OnAction with the answer. The loading indicator is that page's
// IsBusy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum InputType { Default, Name, Number, DecimalNumber, Phone }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public Action<bool> OnAction { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; }
        public InputType InputType { get; set; }
        public bool IsCancellable { get; set; }
        public int? MaxLength { get; set; }
        public Action<PromptResult> OnAction { get; set; }
        // Called with the text the user gave before OnAction; the handler may change Value.
        public Action<PromptTextChangedArgs> OnTextChanged { get; set; }
    }

    public class PromptTextChangedArgs
    {
        public string Value { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public class ActionSheetConfig
    {
        internal string Title, Cancel;
        internal readonly List<(string Text, Action Action)> Options = new List<(string, Action)>();

        public void Add(string text, Action action) => Options.Add((text, action));
        public void SetTitle(string title) => Title = title;
        public void SetCancel(string cancel) => Cancel = cancel;
    }

    public sealed class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        Page busyPage;

        UserDialogs() { }

        public void ShowLoading(string title = null) => OnMainThread(() =>
        {
            if (busyPage != null)
                busyPage.IsBusy = false;
            // Before the app shows its first page there is nothing to show it on.
            busyPage = Application.Current?.MainPage == null ? null : PageOnScreen();
            if (busyPage != null)
                busyPage.IsBusy = true;
        });

        public void HideLoading() => OnMainThread(() =>
        {
            if (busyPage != null)
                busyPage.IsBusy = false;
            busyPage = null;
        });

        // The token is taken as the package's signature has it; a Forms alert cannot be taken back.
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            OnMainThread(async () =>
            {
                await PageOnScreen().DisplayAlert(title, message, okText ?? "OK");
                return true;
            });

        public IDisposable Alert(AlertConfig config) =>
            Show(async page =>
            {
                await page.DisplayAlert(config.Title, config.Message, config.OkText ?? "OK");
                return true;
            }, _ => config.OnAction?.Invoke());

        public IDisposable Confirm(ConfirmConfig config) =>
            Show(page => Ask(page, config), ok => config.OnAction?.Invoke(ok));

        public async Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var ok = await OnMainThread(() => Ask(PageOnScreen(), config));
            config.OnAction?.Invoke(ok);
            return ok;
        }

        public IDisposable Prompt(PromptConfig config) =>
            Show(page => page.DisplayPromptAsync(config.Title, config.Message, config.OkText ?? "OK",
                    config.IsCancellable ? "Cancel" : null, config.Placeholder, config.MaxLength ?? -1,
                    KeyboardFor(config.InputType), config.Text ?? ""),
                text =>
                {
                    if (text != null && config.OnTextChanged != null)
                    {
                        var change = new PromptTextChangedArgs { Value = text };
                        config.OnTextChanged(change);
                        text = change.Value;
                    }
                    config.OnAction?.Invoke(new PromptResult(text != null, text ?? ""));
                });

        public IDisposable ActionSheet(ActionSheetConfig config) =>
            Show(page => page.DisplayActionSheet(config.Title, config.Cancel, null, config.Options.Select(o => o.Text).ToArray()),
                choice => config.Options.FirstOrDefault(o => o.Text == choice).Action?.Invoke());

        static Task<bool> Ask(Page page, ConfirmConfig config) =>
            page.DisplayAlert(config.Title, config.Message, config.OkText ?? "OK", config.CancelText ?? "Cancel");

        static Keyboard KeyboardFor(InputType type)
        {
            switch (type)
            {
                case InputType.Name: return Keyboard.Text;
                case InputType.Number:
                case InputType.DecimalNumber: return Keyboard.Numeric;
                case InputType.Phone: return Keyboard.Telephone;
                default: return Keyboard.Default;
            }
        }

        // The top modal page or the main page, then the current page of each container inside it.
        static Page PageOnScreen()
        {
            var app = Application.Current ?? throw new InvalidOperationException("No app is running.");
            var modal = app.NavigationProxy.ModalStack;
            var page = modal.Count > 0 ? modal[modal.Count - 1] : app.MainPage;
            while (true)
            {
                var inner = page is FlyoutPage flyout ? flyout.Detail : (page as IPageContainer<Page>)?.CurrentPage;
                if (inner == null || inner == page)
                    return page;
                page = inner;
            }
        }

        // Opens a dialog and hands its answer on, on the main thread, as the phone's dialog would:
        // an exception thrown by the callback reaches the app's main loop. Disposing the returned
        // handle before the answer comes drops the answer.
        static IDisposable Show<T>(Func<Page, Task<T>> open, Action<T> answered)
        {
            var handle = new DialogHandle();
            async void Run()
            {
                var answer = await open(PageOnScreen());
                if (!handle.Dropped)
                    answered(answer);
            }
            OnMainThread(Run);
            return handle;
        }

        static void OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }

        static Task<T> OnMainThread<T>(Func<Task<T>> open)
        {
            if (!Device.IsInvokeRequired)
                return open();
            var result = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try { result.SetResult(await open()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task;
        }

        sealed class DialogHandle : IDisposable
        {
            public bool Dropped;
            public void Dispose() => Dropped = true;
        }
    }
}
