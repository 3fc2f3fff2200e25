// Stand-in for a Xamarin.Forms platform's window (UWP desktop, headless): shows the application's pages
// as text, answers DisplayAlert and drives the app with typed commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Terminal
{
    /// <summary>
    /// Screen items are numbered 1, 2, ...; toolbar items t1, t2, ...; the flyout (master) page's items,
    /// printed by `menu`, m1, m2, .... A TARGET is such an id or a shown text (exact, then ignoring case,
    /// then contained); a text not on the screen is looked up in the menu.
    /// </summary>
    public sealed class TerminalHost
    {
        public const string Usage = "commands: show | menu | tap TARGET | type TARGET TEXT | toggle TARGET | pick TARGET ITEM | back | wait SECONDS | quit   (quote a TARGET holding spaces)";

        static readonly object subscriber = new object();
        List<Page> shown = new List<Page>();
        TerminalScreen lastScreen;
        TerminalScreen lastMenu;
        volatile bool quitting;

        public static TerminalHost Current { get; private set; }

        public Application Application { get; }

        public bool Quitting => quitting;

        public TerminalHost(Application application)
        {
            TerminalPlatform.Init();
            Application = application ?? throw new ArgumentNullException(nameof(application));
            Current = this;
            TerminalPlatform.Invoke(() =>
            {
                Sweep();
                Application.SendStart();
            });
            Settle();
        }

        /// <summary>Makes Run return after the current command (the app's close-application code calls it).</summary>
        public void Quit() => quitting = true;

        internal static void SubscribeAlerts()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                var buttons = string.Concat(new[] { args.Accept, args.Cancel }.Where(b => b != null).Select(b => "[" + b + "]"));
                TerminalPlatform.Note($"alert: {args.Title} - {args.Message} {buttons} -> {args.Accept ?? args.Cancel}");
                // Every alert is answered at once: true when it has an accept button, false
                // otherwise. A real Forms platform shows a dialog and waits for the user to press
                // a button.
                TerminalPlatform.Post(() => args.SetResult(args.Accept != null));
            });
        }

        /// <summary>Prints the screen, then runs one command a line until quit or the end of input.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            bool echo = input != Console.In || Console.IsInputRedirected;
            output.WriteLine(Execute("show") + Environment.NewLine);
            Task<string> read = null;
            while (!quitting)
            {
                if (read == null)
                {
                    output.Write(echo ? "" : "> ");
                    output.Flush();
                    read = Task.Run(input.ReadLine);
                }
                if (!read.Wait(200))
                {
                    continue;
                }
                var line = read.Result;
                read = null;
                if (line == null)
                {
                    break;
                }
                output.Write(echo ? "> " + line.Trim() + Environment.NewLine : "");
                var text = Execute(line);
                output.WriteLine(text.Length > 0 ? text + Environment.NewLine : "");
                output.Flush();
            }
            quitting = true;
            TerminalPlatform.Invoke(Application.SendSleep);
        }

        /// <summary>Runs one command on the UI thread, lets the UI settle and returns what the screen shows.</summary>
        public string Execute(string commandLine)
        {
            var rest = (commandLine ?? "").Trim();
            var command = NextToken(ref rest).ToLowerInvariant();
            string message = null;
            try
            {
                if (command == "quit" || command == "exit")
                {
                    Quit();
                    return "";
                }
                if (command == "wait")
                {
                    double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds);
                    var sw = Stopwatch.StartNew();
                    while (sw.Elapsed.TotalSeconds < seconds && !quitting)
                    {
                        Thread.Sleep(200);
                        TerminalPlatform.Invoke(Sweep);
                    }
                }
                else if (command != "" && command != "show" && command != "menu")
                {
                    var target = command == "tap" ? Unquote(rest) : NextToken(ref rest);
                    var argument = Unquote(rest);
                    message = TerminalPlatform.Invoke(() => Act(command, target, argument));
                }
            }
            catch (Exception ex)
            {
                message = "error: " + ex.GetType().Name + ": " + ex.Message;
            }
            Settle();
            var sb = new StringBuilder();
            sb.Append(message == null ? "" : message + Environment.NewLine);
            sb.Append(TerminalPlatform.Invoke(() => Render(command == "menu")));
            while (TerminalPlatform.Notes.TryDequeue(out var note))
            {
                sb.AppendLine("! " + note.Replace("\r", "").Replace("\n", " / "));
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>Waits for the UI queue to be idle ~150 ms, sweeping pages, for at most 3 s.</summary>
        void Settle()
        {
            var sw = Stopwatch.StartNew();
            do
            {
                TerminalPlatform.WaitIdle(150, (int)Math.Max(0, 3000 - sw.ElapsedMilliseconds));
            }
            while (TerminalPlatform.Invoke(Sweep) && sw.ElapsedMilliseconds < 3000);
        }

        IReadOnlyList<Page> Modals => Application.NavigationProxy.ModalStack;

        Page Top => Modals.Count > 0 ? Modals[Modals.Count - 1] : Application.MainPage;

        /// <summary>Enables the platform on reachable pages; sends Disappearing/Appearing as the shown pages change.</summary>
        bool Sweep()
        {
            var reachable = new List<Page>();
            foreach (var page in new[] { Application.MainPage }.Concat(Modals))
            {
                Reach(page, reachable);
            }
            var enable = reachable.Where(p => !p.IsPlatformEnabled).ToList();
            // Pages get IsPlatformEnabled here just by being reachable from MainPage or a modal. A
            // real platform sets it when it creates a renderer for the page.
            enable.ForEach(p => p.IsPlatformEnabled = true);
            var now = Path();
            now.AddRange(now.OfType<FlyoutPage>().Select(f => f.Flyout).ToList());
            now.RemoveAll(p => p == null);
            var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
            var come = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            gone.ForEach(p => Safely(p.SendDisappearing));
            // Appearing and Disappearing come from comparing the shown pages before and after each
            // command or wait tick, not from a window's navigation events. A page pushed and
            // popped within one command therefore gets neither event.
            come.ForEach(p => Safely(p.SendAppearing));
            return enable.Count + gone.Count + come.Count > 0;
        }

        static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                TerminalPlatform.Note("unhandled " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        static void Reach(Page page, List<Page> pages)
        {
            if (page != null && !pages.Contains(page))
            {
                pages.Add(page);
                foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>().ToList())
                {
                    Reach(child, pages);
                }
            }
        }

        /// <summary>From the top page (top modal, else MainPage) down through details and current pages to the shown one.</summary>
        List<Page> Path()
        {
            var path = new List<Page>();
            for (var page = Top; page != null; page = page is FlyoutPage f ? f.Detail : (page as IPageContainer<Page>)?.CurrentPage)
            {
                path.Add(page);
            }
            return path;
        }

        TerminalScreen BuildScreen() => new TerminalScreen(Path().LastOrDefault(), Path().SelectMany(p => p.ToolbarItems).ToList(), "");

        TerminalScreen BuildMenu() => new TerminalScreen((Application.MainPage as FlyoutPage)?.Flyout, new ToolbarItem[0], "m");

        string Render(bool menu)
        {
            var screen = menu ? lastMenu = BuildMenu() : lastScreen = BuildScreen();
            var page = menu ? (Application.MainPage as FlyoutPage)?.Flyout : Path().LastOrDefault();
            var sb = new StringBuilder($"=== {(menu ? "menu: " : "")}{page?.Title} ({page?.GetType().Name ?? "none"}){(!menu && Modals.Count > 0 ? " modal" : "")} ==={Environment.NewLine}");
            var toolbar = screen.Items.Where(i => i.Kind == "toolbar").Select(i => $"[{i.Id}] {i.Text}{i.Detail}").ToList();
            sb.Append(toolbar.Count > 0 ? "toolbar: " + string.Join("  ", toolbar) + Environment.NewLine : "");
            foreach (var item in screen.Items.Where(i => i.Kind != "toolbar"))
            {
                sb.AppendLine(item.ToString());
            }
            return sb.ToString();
        }

        /// <summary>Finds TARGET among the ids last printed, else among the texts shown now (screen, then menu).</summary>
        ScreenItem Resolve(string target, Func<ScreenItem, bool> fits, out string error)
        {
            error = null;
            var item = (lastScreen ?? BuildScreen()).Items.Concat((lastMenu ?? BuildMenu()).Items).FirstOrDefault(i => i.Id == target);
            if (item != null)
            {
                error = fits(item) ? null : $"{target} is a {item.Kind}";
                return error == null ? item : null;
            }
            foreach (var items in new[] { BuildScreen().Items, BuildMenu().Items })
            {
                var candidates = items.Where(i => i.Text != null && fits(i)).ToList();
                item = candidates.FirstOrDefault(i => i.Text == target)
                    ?? candidates.FirstOrDefault(i => string.Equals(i.Text, target, StringComparison.OrdinalIgnoreCase))
                    ?? candidates.FirstOrDefault(i => i.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
                if (item != null)
                {
                    return item;
                }
            }
            item = BuildScreen().Items.FirstOrDefault(i => i.Text?.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
            error = item == null ? $"no such target: {target}" : $"{item.Id} is a {item.Kind}";
            return null;
        }

        string Act(string command, string target, string argument)
        {
            Func<ScreenItem, bool> fits;
            string error = Usage;
            switch (command)
            {
                case "tap": fits = i => i.Kind == "tap" || i.List != null || i.Element is ToolbarItem || i.Element is Button || i.Element is SearchBar || i.Element is Switch || i.Element is CheckBox; break;
                case "type": fits = i => i.Element is InputView; break;
                case "toggle": fits = i => i.Element is Switch || i.Element is CheckBox; break;
                case "pick": fits = i => i.Element is Picker; break;
                case "back": return Back();
                default: return Usage;
            }
            var item = target == "" ? null : Resolve(target, fits, out error);
            if (item == null)
            {
                return error;
            }
            var element = item.Element;
            var tapView = item.Kind == "tap" ? (View)element : item.List != null ? TerminalScreen.FindTap(element) : null;
            if (tapView != null)
            {
                // Each TapGestureRecognizer on the view fires once, whatever its
                // NumberOfTapsRequired. On a real platform, only that many taps fire it.
                tapView.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped(tapView));
            }
            else if (item.List != null)
            {
                ((IListViewController)item.List).NotifyRowTapped(item.Index, (Cell)element);
            }
            else if (element is ToolbarItem toolbarItem)
            {
                ((IMenuItemController)toolbarItem).Activate();
            }
            else if (element is Button button)
            {
                if (!button.IsEnabled)
                {
                    return $"{item.Id} is disabled";
                }
                ((IButtonController)button).SendClicked();
            }
            else if (element is InputView input && command == "type")
            {
                // The whole text is set in one step, even on a disabled or read-only view.
                // TextChanged fires once, and Entry.Completed never fires, as it would when typing
                // ends with Enter on a real platform.
                input.Text = argument;
            }
            else if (element is SearchBar searchBar)
            {
                ((ISearchBarController)searchBar).OnSearchButtonPressed();
            }
            else if (element is Switch sw)
            {
                // Switches and check boxes flip here even when disabled, which a user of a real
                // platform cannot do.
                sw.IsToggled = !sw.IsToggled;
            }
            else if (element is CheckBox box)
            {
                box.IsChecked = !box.IsChecked;
            }
            else if (element is Picker picker)
            {
                return Pick(picker, argument);
            }
            return null;
        }

        static string Pick(Picker picker, string choice)
        {
            var items = picker.Items.ToList();
            var index = new Predicate<string>[] { i => i == choice, i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase), i => i?.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0 }
                .Select(items.FindIndex).FirstOrDefault(i => i >= 0, -1);
            if (index < 0 && int.TryParse(choice, out var number) && number >= 1 && number <= items.Count)
            {
                index = number - 1;
            }
            if (index < 0)
            {
                return $"no item {choice}";
            }
            // The selection is set directly, even on a disabled picker, without the picker dialog
            // a real platform opens.
            picker.SelectedIndex = index;
            return null;
        }

        /// <summary>Like a back button: the shown page may handle it; a modal page that does not is popped.</summary>
        string Back()
        {
            if (Modals.Count > 0)
            {
                if (!Top.SendBackButtonPressed() && Modals.Count > 0)
                {
                    Application.NavigationProxy.PopModalAsync();
                }
                return null;
            }
            return Application.MainPage?.SendBackButtonPressed() == true ? null : "nothing to go back to";
        }

        static string NextToken(ref string rest)
        {
            rest = rest.TrimStart();
            bool quoted = rest.StartsWith("\"");
            int end = quoted ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
            end = end < 0 ? rest.Length : end;
            var token = quoted ? rest.Substring(1, Math.Max(0, end - 1)) : rest.Substring(0, end);
            rest = end + 1 < rest.Length ? rest.Substring(end + 1).Trim() : "";
            return token;
        }

        static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
