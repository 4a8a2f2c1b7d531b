// Part of the phone stand-in: hosts a Xamarin.Forms Application headless, shows the page on screen
// as text and takes a user's taps, typing and answers to dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone : IDisposable
    {
        class Target
        {
            public string Text;
            public Action Tap;
            public Action<string> Type;
            public Action<int> Move;
        }

        readonly List<object> dialogs = new List<object>();
        readonly List<string> notices = new List<string>();
        readonly List<Target> targets = new List<Target>();
        List<Page> onScreen = new List<Page>();
        int openDialogs;
        bool busy;

        public MainLoop Loop { get; } = new MainLoop();
        public Billing Billing { get; }
        // True once the app has closed itself.
        public bool Ended { get; private set; }
        public Application App { get; private set; }
        public List<Exception> Crashes { get; } = new List<Exception>();

        public Phone()
        {
            Billing = new Billing(this);
            Loop.Unhandled += e =>
            {
                Crashes.Add(e);
                Notice($"[the app crashed: {e.GetType().Name}: {e.Message}]");
                Console.Error.WriteLine(e);
            };
        }

        public static Phone StartApp() => Start(() => new SolmeVel.App());

        // Starts the app as the phone's platform does: the platform services first, then the app.
        public static Phone Start(Func<Application> createApp)
        {
            var phone = new Phone();
            phone.Loop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(phone.Loop, phone.Notice);
                Device.Info = new PhoneInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Xamarin.Essentials.Platform.Init(phone.Notice, "1.0." + VersionInfo.Code, VersionInfo.Code.ToString());
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.RegisterSingleton<SolmeVel.Dependencies.ISolmeVelSubcription>(phone.Billing);
                DependencyService.RegisterSingleton<SolmeVel.Helpers.IFirebase>(new Firebase(phone));
                DependencyService.RegisterSingleton<SolmeVel.Dependencies.IVersionInfoService>(new VersionInfo());
                DependencyService.RegisterSingleton<SolmeVel.Dependencies.IFacebookManager>(new Facebook(phone));
                DependencyService.RegisterSingleton<SolmeVel.Dependencies.IKillAppService>(new KillApp(phone));
                DependencyService.RegisterSingleton<SolmeVel.IKeyboardHelper>(new Keyboard());
                DependencyService.RegisterSingleton<SolmeVel.Localize.ILocalize>(new Localize());
                MessagingCenter.Subscribe<Application, string>(phone, "Toast", (app, text) => phone.Notice($"[toast] {text}"));
                MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (p, a) => phone.Open(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (p, a) => phone.Open(a));
                MessagingCenter.Subscribe<Page, PromptArguments>(phone, Page.PromptSignalName, (p, a) => phone.Open(a));
                MessagingCenter.Subscribe<Page, bool>(phone, Page.BusySetSignalName, (p, b) => phone.busy = b);
            });
            phone.Loop.Invoke(() =>
            {
                phone.App = createApp();
                Application.Current = phone.App;
                // A page shown modally (a popup) is on screen at once: a dialog it opens right away shows.
                phone.App.ModalPushed += (sender, e) => e.Modal.IsPlatformEnabled = true;
                phone.App.SendStart();
            });
            phone.Settle();
            return phone;
        }

        public void End(string why)
        {
            Notice(why);
            Ended = true;
        }

        public void Notice(string text)
        {
            lock (notices)
                notices.Add(text);
        }

        void Open(object dialog)
        {
            dialogs.Add(dialog);
            openDialogs = dialogs.Count;
        }

        void Close(object dialog)
        {
            dialogs.Remove(dialog);
            openDialogs = dialogs.Count;
        }

        // Lets the app finish what the last step started, then brings the screen up to date.
        void Settle()
        {
            for (int i = 0; i < 5; i++)
            {
                Loop.WaitIdle(() => openDialogs > 0);
                if (!Loop.Invoke(() => SyncScreen() | SyncRows()))
                    break;
            }
        }

        // The pages on screen, outermost first: the top modal page or the main page, then the
        // current page of each container inside it. Popups (Rg.Plugins.Popup) are drawn over the
        // page under them, which stays on screen: they come last.
        List<Page> Chain()
        {
            var modal = App.NavigationProxy.ModalStack;
            var popups = modal.Reverse().TakeWhile(p => p is Rg.Plugins.Popup.Pages.PopupPage).Reverse().ToList();
            var under = modal.Count - popups.Count;
            var page = under > 0 ? modal[under - 1] : App.MainPage;
            var chain = new List<Page>();
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = page is FlyoutPage flyout ? flyout.Detail : (page as IPageContainer<Page>)?.CurrentPage;
            }
            chain.AddRange(popups);
            return chain;
        }

        // Sends Disappearing and Appearing as the pages on screen change; true when they did.
        bool SyncScreen()
        {
            var chain = Chain();
            if (chain.SequenceEqual(onScreen))
                return false;
            foreach (var page in Enumerable.Reverse(onScreen).Where(p => !chain.Contains(p)).ToList())
                page.SendDisappearing();
            var before = onScreen;
            onScreen = chain;
            foreach (var page in chain)
            {
                page.IsPlatformEnabled = true;
                if (!before.Contains(page))
                    page.SendAppearing();
            }
            // As the platform draws them, the views on screen are laid out on the phone's screen:
            // they have sizes (Width, Height).
            var screen = Device.Info.ScaledScreenSize;
            foreach (var page in chain)
                Draw(page);
            foreach (var page in chain.Where(p => p.Parent is Application || App.NavigationProxy.ModalStack.Contains(p)))
            {
                page.Layout(new Rectangle(0, 0, screen.Width, screen.Height));
                page.ForceLayout();
            }
            return true;
        }

        // The platform has drawn the element and the views inside it.
        static void Draw(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                Draw(child);
        }

        // A phone's list tells the app (ItemAppearing) when a row comes into view; here every row of
        // a list on screen is in view. True when a row appeared.
        bool SyncRows()
        {
            var appeared = false;
            foreach (var list in ListsIn(Chain().Last()))
            {
                var seen = shownRows.GetOrCreateValue(list);
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                var cells = new List<Cell>();
                for (int i = 0; i < items.Count; i++)
                {
                    if (!list.IsGroupingEnabled)
                        cells.Add(items[i]);
                    else
                        for (int g = 0, n = items.GetGroup(i).Count; g < n; g++)
                            cells.Add(items.GetGroup(i)[g]);
                }
                foreach (var cell in cells.Where(c => c.BindingContext != null && seen.Add(c.BindingContext)))
                {
                    list.SendCellAppearing(cell);
                    appeared = true;
                }
            }
            return appeared;
        }

        // The items whose rows each list has shown.
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, HashSet<object>> shownRows = new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, HashSet<object>>();

        static IEnumerable<ListView> ListsIn(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return Enumerable.Empty<ListView>();
            if (element is ListView list)
                return new[] { list };
            var children = element is ContentPage page ? new Element[] { page.Content } : ((IElementController)element).LogicalChildren.ToArray();
            return children.Where(c => c != null).SelectMany(ListsIn);
        }

        // Runs work on the main thread, as the app's own code runs, and waits until it is done.
        public void Run(Func<Task> work)
        {
            Task task = null;
            Loop.Invoke(() => task = work());
            Settle();
            if (!task.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("The work on the main thread did not finish.");
            task.GetAwaiter().GetResult();
        }

        public string Screen()
        {
            Settle();
            return Loop.Invoke(Render);
        }

        string Render()
        {
            targets.Clear();
            var text = new StringBuilder();
            lock (notices)
            {
                foreach (var notice in notices)
                    text.AppendLine(notice);
                notices.Clear();
            }
            var chain = Chain();
            var top = chain.Last();
            if (top is Rg.Plugins.Popup.Pages.PopupPage)
                chain = new List<Page> { top };
            foreach (var tabbed in chain.OfType<TabbedPage>())
                text.AppendLine("tabs: " + string.Join("  ", tabbed.Children.Select(tab =>
                    Add(tab.Title + (tab == tabbed.CurrentPage ? "*" : ""), tap: () => tabbed.CurrentPage = tab))));
            text.AppendLine($"== {top.Title ?? top.GetType().Name} ==" + (busy ? " (loading...)" : ""));
            // The page's background image, by its name: the images themselves are not here.
            if (top.BackgroundImageSource is FileImageSource background)
                text.AppendLine("background: " + background.File);
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                text.AppendLine(Add(string.IsNullOrEmpty(item.Text) && item.IconImageSource != null ? $"(image {item.IconImageSource})" : $"({item.Text})", ((IMenuItemController)item).Activate));
            Walk(top, text, "");
            if (dialogs.Count > 0)
                RenderDialog(dialogs[0], text);
            return text.ToString();
        }

        string Add(string label, Action tap = null, Action<string> type = null, Action<int> move = null)
        {
            if (!reachable)
                return label;
            targets.Add(new Target { Text = label, Tap = tap, Type = type, Move = move });
            return $"[{targets.Count}] {label}";
        }

        void Line(StringBuilder text, string indent, string line) => text.AppendLine(indent + line);

        static TapGestureRecognizer TapOf(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        // Runs the recognizer's command (SendTapped does, when it can execute) and its Tapped.
        static void SendTap(View view, TapGestureRecognizer tap) => tap.SendTapped(view);

        void Walk(Element element, StringBuilder text, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var view = element as View;
            var tap = view == null ? null : TapOf(view);
            switch (element)
            {
                case Label label:
                    var words = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrWhiteSpace(words))
                        return;
                    Line(text, indent, tap == null ? words : Add(words, () => SendTap(label, tap)));
                    // A link inside the text (a span the user can tap) has a number of its own.
                    foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
                        Line(text, indent + "    ", Add("link: " + span.Text, () => SendTap(label, span.GestureRecognizers.OfType<TapGestureRecognizer>().First())));
                    return;
                case Button button:
                    Line(text, indent, Add($"({button.Text})" + (button.IsEnabled ? "" : " disabled"), ((IButtonController)button).SendClicked));
                    return;
                case ImageButton imageButton:
                    Line(text, indent, Add($"(image {imageButton.Source})", ((IButtonController)imageButton).SendClicked));
                    return;
                case InputView input when input is Entry || input is Editor:
                    var hint = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    var shown = (input as Entry)?.IsPassword == true && !string.IsNullOrEmpty(input.Text) ? new string('*', input.Text.Length) : input.Text;
                    Line(text, indent, Add($"[{hint}: {shown}]", type: value => TypeInto(input, value)));
                    return;
                case Switch toggle:
                    Line(text, indent, Add(toggle.IsToggled ? "[on]" : "[off]", () => toggle.IsToggled = !toggle.IsToggled));
                    return;
                case CheckBox check:
                    Line(text, indent, Add(check.IsChecked ? "[x]" : "[ ]", () => check.IsChecked = !check.IsChecked));
                    return;
                case Image image:
                    if (tap != null)
                        Line(text, indent, Add($"<image {image.Source}>", () => SendTap(image, tap)));
                    return;
                case ListView list:
                    WalkList(list, text, indent);
                    // A list that hears a tap anywhere on it (a recognizer of its own) can be
                    // tapped as a whole; it comes after its rows.
                    if (tap != null)
                        Line(text, indent, Add("<list>", () => SendTap(list, tap)));
                    return;
                case OxyPlot.Xamarin.Forms.PlotView plot:
                    Line(text, indent, ChartText(plot));
                    return;
                case Picker picker:
                    Line(text, indent, Add($"[picker: {picker.SelectedItem}]", type: value => Pick(picker, value)) + " of: " + string.Join(" | ", picker.Items));
                    return;
                case SegmentedControl.FormsPlugin.Abstractions.SegmentedControl segments:
                    Line(text, indent, "segments: " + string.Join("  ", segments.Children.Select((option, i) =>
                        Add(option.Text + (i == segments.SelectedSegment ? "*" : ""), () => segments.SelectedSegment = i))));
                    return;
            }
            if (tap != null)
                Line(text, indent, Add("<" + Summary(element) + ">", () => SendTap(view, tap)));
            var children = element is ContentPage page ? new Element[] { page.Content } : ((IElementController)element).LogicalChildren.ToArray();
            foreach (var child in children.Where(c => c != null))
            {
                var wasReachable = reachable;
                reachable &= !Covered(child, children);
                Walk(child, text, indent);
                reachable = wasReachable;
            }
        }

        // False while the views walked lie under another view, which a finger's tap lands on
        // instead: they are shown, but can't be tapped or typed into.
        bool reachable = true;

        // A view lies under a later sibling (drawn over it) that takes taps (enabled, not input
        // transparent) and covers all of it.
        static bool Covered(Element element, Element[] siblings) => element is View view && siblings.Skip(Array.IndexOf(siblings, element) + 1).OfType<View>().Any(top =>
            top.IsVisible && top.IsEnabled && !top.InputTransparent && top.Width > 0 && top.Height > 0 && top.Bounds.Contains(view.Bounds)
            && (top is Button || top is ImageButton || top is InputView || TapOf(top) != null));

        void WalkList(ListView list, StringBuilder text, string indent)
        {
            if (list.Header is View header)
                Walk(header, text, indent);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    Line(text, indent, "-- " + (group.HeaderContent == null ? "" : CellText(group.HeaderContent)));
                    // A header the user can tap (to open or close its group) shows its tappable parts.
                    if (group.HeaderContent is ViewCell headerCell && headerCell.View != null)
                        WalkInside(headerCell.View, text, indent + "    ");
                    for (int i = 0; i < group.Count; i++)
                        Row(list, text, indent, group[i], g, i);
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                    Row(list, text, indent, items[i], -1, i);
            }
            if (list.Footer is View footer)
                Walk(footer, text, indent);
        }

        void Row(ListView list, StringBuilder text, string indent, Cell cell, int group, int index)
        {
            Action tap = group < 0 ? (Action)(() => list.NotifyRowTapped(index, cell)) : () => list.NotifyRowTapped(group, index, cell);
            // A list the user may reorder (SolmeVel.Effects.Sorting) lets its rows be dragged, as the
            // phone's list does: the row's item moves in the list's items.
            Action<int> move = group < 0 && SolmeVel.Effects.Sorting.GetIsSortable(list) ? (Action<int>)(to => MoveRow(list, index, to)) : null;
            Line(text, indent, Add("row: " + CellText(cell), tap, move: move));
            if (cell is ViewCell viewCell && viewCell.View != null)
                WalkInside(viewCell.View, text, indent + "    ");
        }

        static void MoveRow(ListView list, int from, int to)
        {
            var items = (System.Collections.IList)list.ItemsSource;
            to = Math.Max(0, Math.Min(to, items.Count - 1));
            var move = items.GetType().GetMethod("Move", new[] { typeof(int), typeof(int) });
            if (move != null)
            {
                move.Invoke(items, new object[] { from, to });
                return;
            }
            var item = items[from];
            items.RemoveAt(from);
            items.Insert(to, item);
        }

        // The controls inside a list row, each with its own number; the row's text is already shown.
        void WalkInside(Element element, StringBuilder text, string indent)
        {
            var inner = new StringBuilder();
            Walk(element, inner, indent);
            foreach (var line in inner.ToString().Split('\n').Where(l => l.TrimStart().StartsWith("[")))
                text.AppendLine(line.TrimEnd('\r'));
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                case SwitchCell switchCell:
                    return $"{switchCell.Text} [{(switchCell.On ? "on" : "off")}]";
                case EntryCell entryCell:
                    return $"{entryCell.Label} [{entryCell.Text}]";
                case ViewCell viewCell when viewCell.View != null:
                    return Summary(viewCell.View);
            }
            return "";
        }

        // The texts shown inside an element, for a row or a tappable area.
        static string Summary(Element element)
        {
            var texts = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible)
                    return;
                if (e is Label l && !string.IsNullOrWhiteSpace(l.FormattedText?.ToString() ?? l.Text))
                    texts.Add(l.FormattedText?.ToString() ?? l.Text);
                else if (e is Button b && !string.IsNullOrWhiteSpace(b.Text))
                    texts.Add($"({b.Text})");
                else if (e is OxyPlot.Xamarin.Forms.PlotView plot)
                    texts.Add(ChartText(plot));
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Collect(child);
            }
            Collect(element);
            return string.Join(" | ", texts);
        }

        // A chart as text: its title and the values of each of its series, in order.
        static string ChartText(OxyPlot.Xamarin.Forms.PlotView plot)
        {
            var series = plot.Model?.Series.OfType<OxyPlot.Series.DataPointSeries>() ?? Enumerable.Empty<OxyPlot.Series.DataPointSeries>();
            return "chart: " + plot.Model?.Title + string.Concat(series.Select(s =>
                $" [{s.Title}{(string.IsNullOrEmpty(s.Title) ? "" : ": ")}{string.Join(", ", s.Points.Select(p => p.Y.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)))}]"));
        }

        static void TypeInto(InputView input, string value)
        {
            input.SetValue(VisualElement.IsFocusedPropertyKey, true);
            input.Text = value;
            input.SetValue(VisualElement.IsFocusedPropertyKey, false);
        }

        // Picks an item of a picker, by its text or its number (1 is the first), as the user does:
        // the picker takes the focus, the item is chosen, the picker loses the focus.
        static void Pick(Picker picker, string value)
        {
            var index = picker.Items.ToList().FindIndex(item => string.Equals(item, value.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(value, out var number) && number >= 1 && number <= picker.Items.Count)
                index = number - 1;
            if (index < 0)
                throw new ArgumentException($"The picker has no item '{value}'.");
            picker.SetValue(VisualElement.IsFocusedPropertyKey, true);
            picker.SelectedIndex = index;
            picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
        }

        void RenderDialog(object dialog, StringBuilder text)
        {
            text.AppendLine("-- dialog --");
            switch (dialog)
            {
                case AlertArguments alert:
                    text.AppendLine(alert.Title);
                    text.AppendLine(alert.Message);
                    text.AppendLine(string.Join("  ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"({b})")));
                    break;
                case ActionSheetArguments sheet:
                    text.AppendLine(sheet.Title);
                    text.AppendLine(string.Join("  ", new[] { sheet.Destruction }.Concat(sheet.Buttons).Concat(new[] { sheet.Cancel }).Where(b => b != null).Select(b => $"({b})")));
                    break;
                case PromptArguments prompt:
                    text.AppendLine(prompt.Title);
                    text.AppendLine(prompt.Message);
                    text.AppendLine($"[{prompt.Placeholder}: {prompt.InitialValue}]  ({prompt.Accept})  ({prompt.Cancel})");
                    break;
            }
        }

        // Answers the dialog on screen: a button's text, or the text typed into a prompt.
        // An empty answer cancels.
        public string Answer(string answer)
        {
            Loop.Invoke(() =>
            {
                if (dialogs.Count == 0)
                    throw new InvalidOperationException("No dialog is open.");
                var dialog = dialogs[0];
                bool Is(string button) => button != null && string.Equals(button, answer, StringComparison.OrdinalIgnoreCase);
                switch (dialog)
                {
                    case AlertArguments alert:
                        if (!Is(alert.Accept) && !Is(alert.Cancel) && answer != "")
                            throw new ArgumentException($"The dialog has no button '{answer}'.");
                        Close(dialog);
                        alert.SetResult(Is(alert.Accept));
                        break;
                    case ActionSheetArguments sheet:
                        var choice = new[] { sheet.Destruction, sheet.Cancel }.Concat(sheet.Buttons).FirstOrDefault(Is);
                        if (choice == null && answer != "")
                            throw new ArgumentException($"The dialog has no button '{answer}'.");
                        Close(dialog);
                        sheet.SetResult(choice ?? sheet.Cancel);
                        break;
                    case PromptArguments prompt:
                        Close(dialog);
                        prompt.SetResult(answer == "" || Is(prompt.Cancel) ? null : answer);
                        break;
                }
            });
            return Screen();
        }

        Target Find(string what)
        {
            if (int.TryParse(what, out var number) && number >= 1 && number <= targets.Count)
                return targets[number - 1];
            bool Match(Target t, Func<string, bool> test) => test(t.Text.Trim('(', ')', '[', ']', '<', '>', '*').Replace(" disabled", ""));
            return targets.FirstOrDefault(t => Match(t, s => string.Equals(s, what, StringComparison.OrdinalIgnoreCase)))
                ?? targets.FirstOrDefault(t => t.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ArgumentException($"Nothing on screen is '{what}'.");
        }

        // Taps a button, a tapped label or image, a toolbar item, a tab or a list row, by its
        // number on the last screen shown or by its text.
        public string Tap(string what)
        {
            if (dialogs.Count > 0)
                return Answer(what);
            Loop.Invoke(() =>
            {
                Render();
                var target = Find(what);
                if (target.Tap == null)
                    throw new ArgumentException($"'{what}' can't be tapped.");
                target.Tap();
            });
            return Screen();
        }

        // Types into an entry, found by its number or by its placeholder; in a picker, picks the item
        // of that text.
        public string Type(string what, string value)
        {
            Loop.Invoke(() =>
            {
                Render();
                var target = Find(what);
                if (target.Type == null)
                    throw new ArgumentException($"'{what}' is not an entry.");
                target.Type(value);
            });
            return Screen();
        }

        // Drags a row of a list the user may reorder to another place (1 is the top), found by its
        // number or its text.
        public string Move(string what, int position)
        {
            Loop.Invoke(() =>
            {
                Render();
                var target = Find(what);
                if (target.Move == null)
                    throw new ArgumentException($"'{what}' can't be moved.");
                target.Move(position - 1);
            });
            return Screen();
        }

        // The phone's airplane mode: on, the app is told it has no connection.
        public string Airplane(bool on)
        {
            Loop.Invoke(() => Plugin.Connectivity.CrossConnectivity.Current.AirplaneMode = on);
            return Screen();
        }

        // The phone's back button: closes a dialog, a modal page, or goes back in the app.
        public string Back()
        {
            if (dialogs.Count > 0)
                return Answer("");
            Loop.Invoke(() =>
            {
                if (App.NavigationProxy.ModalStack.Count > 0)
                    App.MainPage.Navigation.PopModalAsync();
                else if (!App.MainPage.SendBackButtonPressed())
                    Notice("[back leaves the app]");
            });
            return Screen();
        }

        public void Dispose()
        {
            Loop.Invoke(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                MessagingCenter.Unsubscribe<Page, bool>(this, Page.BusySetSignalName);
                MessagingCenter.Unsubscribe<Application, string>(this, "Toast");
            });
            Loop.Stop();
        }
    }
}
