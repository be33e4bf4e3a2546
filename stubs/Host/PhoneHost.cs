// The phone stand-in (stubs/Host): does on this machine what MainActivity and Android do for the app.
// This file: the phone itself. It starts the platform and the app on the phone's main thread, keeps the
// visible pages appearing and disappearing as Android's renderers do, shows Xamarin.Forms' dialogs, the
// toasts and the questions of the device features, and carries out what the user types (tap, type, back...).
// Tests drive it by code: Start, Screen, Run, Answer.

#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

#endregion

namespace GaltaDor.Host
{
    /// <summary>A dialog, action sheet, prompt or question waiting for the user's answer.</summary>
    public sealed class PhoneDialog
    {
        public string Kind { get; internal set; }

        public string Title { get; internal set; }

        public string Message { get; internal set; }

        public IReadOnlyList<string> Buttons { get; internal set; } = new string[0];

        public string Placeholder { get; internal set; }

        public string InitialValue { get; internal set; }

        /// <summary>Answers with a button's text (or, for a prompt or question, the text typed); false when it does not fit.</summary>
        internal Func<string, bool> Answer { get; set; }

        /// <summary>What the back button does to it.</summary>
        internal Action Dismiss { get; set; }
    }

    /// <summary>The phone's command-line options.</summary>
    public sealed class PhoneOptions
    {
        /// <summary>The servers stand-in (stubs/Api): the app's API and recognition endpoints.</summary>
        public string Api { get; set; } = "http://127.0.0.1:5080/";

        /// <summary>Runs the loyalty module instead of the business-card module.</summary>
        public bool Loyalty { get; set; }

        /// <summary>The phone's data folder (Xamarin.Essentials.Phone.DataDirectory) when given.</summary>
        public string DataDirectory { get; set; }

        public static PhoneOptions Parse(string[] args)
        {
            var options = new PhoneOptions();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--api":
                        options.Api = args[++i];
                        if (!options.Api.EndsWith("/"))
                        {
                            options.Api += "/";
                        }
                        break;
                    case "--loyalty":
                        options.Loyalty = true;
                        break;
                    case "--bcard":
                        options.Loyalty = false;
                        break;
                    case "--data":
                        options.DataDirectory = args[++i];
                        break;
                    default:
                        throw new ArgumentException("unknown option " + args[i] + " (options: --api URL, --loyalty, --bcard, --data DIR)");
                }
            }
            return options;
        }
    }

    public sealed partial class PhoneHost : IDisposable
    {
        #region Fields

        private static readonly ConditionalWeakTable<VisualElement, object> _attached = new ConditionalWeakTable<VisualElement, object>();

        private readonly object _lock = new object();
        private readonly List<PhoneDialog> _dialogs = new List<PhoneDialog>();
        private readonly List<string> _toasts = new List<string>();
        private readonly List<string> _said = new List<string>();
        private List<Page> _appeared = new List<Page>();
        private VisualElement _focused;
        private PhoneScreen _lastScreen;
        private string _lastPrinted;
        private int _printCount;
        private bool _sleeping;
        private string _lastDrawError;
        private System.Diagnostics.TraceListener _log;

        #endregion

        #region Constructors

        public PhoneHost()
        {
        }

        #endregion

        #region Properties

        public static PhoneHost Current { get; private set; }

        public PhoneOptions Options { get; private set; }

        public PhoneMainThread MainThread { get; private set; }

        /// <summary>Where the screens and what the phone says are written.</summary>
        public Action<string> Output { get; set; } = Console.WriteLine;

        /// <summary>Prints the screen each time it changes (the console phone does; tests read Screen instead).</summary>
        public bool AutoPrint { get; set; }

        /// <summary>How long the main thread must stay quiet to count as idle.</summary>
        public TimeSpan QuietTime { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>How long Run waits for the app to become idle.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>Set when the user quit (the `quit` command) or the app called Application.Quit.</summary>
        public bool HasQuit { get; private set; }

        /// <summary>The dialogs waiting for an answer, the top one last.</summary>
        public IReadOnlyList<PhoneDialog> Dialogs
        {
            get
            {
                lock (_lock)
                {
                    return _dialogs.ToList();
                }
            }
        }

        /// <summary>The toasts shown since the last command.</summary>
        public IReadOnlyList<string> Toasts
        {
            get
            {
                lock (_lock)
                {
                    return _toasts.ToList();
                }
            }
        }

        /// <summary>Everything the phone said (device features, notes), oldest first.</summary>
        public IReadOnlyList<string> Said
        {
            get
            {
                lock (_lock)
                {
                    return _said.ToList();
                }
            }
        }

        #endregion

        #region Start

        /// <summary>Turns the phone on and opens the app (MainActivity.OnCreate, then OnStart); returns when the app is idle.</summary>
        public void Start(params string[] args)
        {
            Options = PhoneOptions.Parse(args);
            Current = this;

            if (Options.DataDirectory != null)
            {
                Phone.DataDirectory = System.IO.Path.GetFullPath(Options.DataDirectory);
            }
            Phone.Say = Say;
            Phone.AskAsync = AskAsync;

            // The phone's log (Android's logcat): what the app writes to Debug and Trace.
            System.IO.Directory.CreateDirectory(Phone.DataDirectory);
            var log = new System.IO.StreamWriter(System.IO.Path.Combine(Phone.DataDirectory, "logcat.txt"), true) { AutoFlush = true };
            _log = new System.Diagnostics.TextWriterTraceListener(log);
            System.Diagnostics.Trace.Listeners.Add(_log);

            MainThread = new PhoneMainThread();
            MainThread.UnhandledException += OnUnhandledException;
            MainThread.Drained += OnDrained;

            MainThread.Invoke(() =>
            {
                // Forms.Init
                PhonePlatform.Init(MainThread, FileSystem.AppDataDirectory);
                PhonePlatform.Services.Say = Say;
                PhonePlatform.Services.Quit = () => HasQuit = true;
                SubscribeDialogs();

                OnCreate();

                // FormsAppCompatActivity.OnStart
                Application.Current?.SendStart();
            });

            WaitIdleAsync().GetAwaiter().GetResult();
        }

        /// <summary>Turns the phone off: the app goes to sleep and the phone stops listening (so that another phone can start in this process).</summary>
        public void Stop()
        {
            if (MainThread == null)
            {
                return;
            }
            MainThread.Invoke(() =>
            {
                if (!HasQuit)
                {
                    HasQuit = true;
                    Application.Current?.SendSleep();
                }
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                if (UserDialogs.Instance is UserDialogsImpl userDialogs)
                {
                    userDialogs.Toasted -= OnToasted;
                    userDialogs.LoadingChanged -= Wake;
                }
                PopupNavigation.Instance.Pushed -= OnPopupsChanged;
                PopupNavigation.Instance.Popped -= OnPopupsChanged;
            });
            MainThread.Drained -= OnDrained;
            MainThread.Stop();
            // Xamarin.Forms without a platform again, as before Forms.Init (code of this process that runs after the phone gets none of the stopped phone's).
            Device.PlatformServices = null;
            System.Diagnostics.Trace.Listeners.Remove(_log);
            _log.Dispose();
        }

        public void Dispose() => Stop();

        private void OnToasted(ToastConfig toast)
        {
            lock (_lock)
            {
                _toasts.Add(toast.Message);
            }
            Wake();
        }

        private void OnPopupsChanged(object sender, Rg.Plugins.Popup.Pages.PopupPage page) => Wake();

        private void SubscribeDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, arguments) =>
            {
                var buttons = new List<string>();
                if (arguments.Accept != null)
                {
                    buttons.Add(arguments.Accept);
                }
                if (arguments.Cancel != null)
                {
                    buttons.Add(arguments.Cancel);
                }
                AddDialog(new PhoneDialog
                {
                    Kind = "Alert",
                    Title = arguments.Title,
                    Message = arguments.Message,
                    Buttons = buttons,
                    Answer = text =>
                    {
                        if (arguments.Accept != null && Matches(text, arguments.Accept, 0))
                        {
                            arguments.SetResult(true);
                            return true;
                        }
                        if (arguments.Accept == null || Matches(text, arguments.Cancel, buttons.Count - 1))
                        {
                            arguments.SetResult(false);
                            return true;
                        }
                        return false;
                    },
                    Dismiss = () => arguments.SetResult(false),
                });
            });

            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, arguments) =>
            {
                var buttons = (arguments.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
                if (arguments.Destruction != null)
                {
                    buttons.Add(arguments.Destruction);
                }
                if (arguments.Cancel != null)
                {
                    buttons.Add(arguments.Cancel);
                }
                AddDialog(new PhoneDialog
                {
                    Kind = "Action sheet",
                    Title = arguments.Title,
                    Buttons = buttons,
                    Answer = text =>
                    {
                        for (int i = 0; i < buttons.Count; i++)
                        {
                            if (Matches(text, buttons[i], i))
                            {
                                arguments.SetResult(buttons[i]);
                                return true;
                            }
                        }
                        return false;
                    },
                    Dismiss = () => arguments.SetResult(null),
                });
            });

            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, arguments) =>
            {
                AddDialog(new PhoneDialog
                {
                    Kind = "Prompt",
                    Title = arguments.Title,
                    Message = arguments.Message,
                    Placeholder = arguments.Placeholder,
                    InitialValue = arguments.InitialValue,
                    Buttons = new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null).ToList(),
                    Answer = text =>
                    {
                        if (arguments.Cancel != null && string.Equals(text, arguments.Cancel, StringComparison.OrdinalIgnoreCase))
                        {
                            arguments.SetResult(null);
                            return true;
                        }
                        // OK on the unchanged field gives its initial value; nothing typed gives a cleared field.
                        if (arguments.Accept != null && string.Equals(text, arguments.Accept, StringComparison.OrdinalIgnoreCase))
                        {
                            text = arguments.InitialValue ?? "";
                        }
                        text ??= "";
                        if (arguments.MaxLength >= 0 && text.Length > arguments.MaxLength)
                        {
                            text = text.Substring(0, arguments.MaxLength);
                        }
                        arguments.SetResult(text);
                        return true;
                    },
                    Dismiss = () => arguments.SetResult(null),
                });
            });

            if (UserDialogs.Instance is UserDialogsImpl userDialogs)
            {
                userDialogs.Toasted += OnToasted;
                userDialogs.LoadingChanged += Wake;
            }
            PopupNavigation.Instance.Pushed += OnPopupsChanged;
            PopupNavigation.Instance.Popped += OnPopupsChanged;
        }

        private static bool Matches(string text, string button, int index)
        {
            text = (text ?? "").Trim();
            return string.Equals(text, button, StringComparison.OrdinalIgnoreCase)
                || (int.TryParse(text, out var number) && number == index + 1);
        }

        private void AddDialog(PhoneDialog dialog)
        {
            lock (_lock)
            {
                _dialogs.Add(dialog);
            }
            Wake();
        }

        /// <summary>Makes the main thread drain once more, so the screen is brought up to date.</summary>
        private void Wake() => MainThread.Post(() => { });

        #endregion

        #region Screen

        /// <summary>The screen as text (drawn now).</summary>
        public string Screen() => CurrentScreen().Text;

        /// <summary>The screen with its numbered elements (drawn now).</summary>
        public PhoneScreen CurrentScreen() => MainThread.Invoke(Render);

        /// <summary>Writes the screen to Output; unless forced, only when it changed since it was last written.</summary>
        public void PrintScreen(bool force = false)
        {
            MainThread.Invoke(() =>
            {
                PhoneScreen screen;
                try
                {
                    screen = Render();
                }
                catch (Exception ex)
                {
                    Output("(the screen cannot be drawn: " + ex.Message + ")");
                    return;
                }
                if (force || screen.Text != _lastPrinted)
                {
                    _lastPrinted = screen.Text;
                    _printCount++;
                    Output(Environment.NewLine + screen.Text);
                }
            });
        }

        private PhoneScreen Render()
        {
            UpdateVisiblePages();
            _lastScreen = new PhoneScreenRenderer(this).Render();
            foreach (var action in _lastScreen.Actions)
            {
                if (action.Element is VisualElement visual)
                {
                    Attach(visual);
                }
            }
            return _lastScreen;
        }

        private void OnDrained()
        {
            try
            {
                UpdateVisiblePages();
                if (AutoPrint && !HasQuit)
                {
                    var screen = Render();
                    if (screen.Text != _lastPrinted)
                    {
                        _lastPrinted = screen.Text;
                        _printCount++;
                        Output(Environment.NewLine + screen.Text);
                    }
                }
                _lastDrawError = null;
            }
            catch (Exception ex)
            {
                // A page that cannot be drawn is reported once, not on every pass.
                if (_lastDrawError != ex.Message)
                {
                    _lastDrawError = ex.Message;
                    OnUnhandledException(ex);
                }
            }
        }

        /// <summary>The page the user sees inside <paramref name="root"/> (the current page of its navigation, shell or tabs).</summary>
        public static Page VisiblePage(Page root) => VisibleChain(root).LastOrDefault();

        private static List<Page> VisibleChain(Page root)
        {
            var chain = new List<Page>();
            var page = root;
            while (page != null)
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage navigationPage:
                        page = navigationPage.CurrentPage;
                        break;
                    case Shell shell:
                        page = ShellPage(shell);
                        break;
                    case TabbedPage tabbedPage:
                        page = tabbedPage.CurrentPage;
                        break;
                    case FlyoutPage flyoutPage:
                        page = flyoutPage.Detail;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return chain;
        }

        /// <summary>The shell's presented page; like the shell renderer, makes the current content's page from its template.</summary>
        private static Page ShellPage(Shell shell)
        {
            var section = shell.CurrentItem?.CurrentItem;
            if (section == null)
            {
                return null;
            }
            if (section.CurrentItem != null)
            {
                ((IShellContentController)section.CurrentItem).GetOrCreateContent();
            }
            return ((IShellSectionController)section).PresentedPage;
        }

        /// <summary>
        /// What Android's renderers do as pages come and go: the pages now on screen get Appearing (outer first),
        /// those no longer on screen get Disappearing (inner first).
        /// </summary>
        private void UpdateVisiblePages()
        {
            var application = Application.Current;
            if (application?.MainPage == null || _sleeping)
            {
                return;
            }

            // A shell presents its modal pages itself (its presented page is the top modal page).
            var top = application.MainPage is Shell ? application.MainPage : application.MainPage.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;
            var chain = VisibleChain(top);

            foreach (var page in PopupNavigation.Instance.PopupStack)
            {
                if (!page.IsPlatformEnabled)
                {
                    page.IsPlatformEnabled = true;
                    AttachAll(page);
                }
            }

            if (chain.SequenceEqual(_appeared))
            {
                return;
            }

            var gone = _appeared.Where(page => !chain.Contains(page)).Reverse().ToList();
            var come = chain.Where(page => !_appeared.Contains(page)).ToList();
            _appeared = chain;

            foreach (var page in gone)
            {
                page.SendDisappearing();
            }
            foreach (var page in come)
            {
                page.IsPlatformEnabled = true;
                AttachAll(page);
                page.SendAppearing();
            }
        }

        /// <summary>As a renderer does for each view: listens for the view's focus requests.</summary>
        private void AttachAll(Element element)
        {
            foreach (var visual in element.Descendants().OfType<VisualElement>())
            {
                Attach(visual);
            }
        }

        private void Attach(VisualElement visual)
        {
            if (_attached.TryGetValue(visual, out _))
            {
                return;
            }
            _attached.Add(visual, null);
            ((IVisualElementController)visual).FocusChangeRequested += (sender, args) =>
            {
                if (args.Focus)
                {
                    FocusOn(visual);
                }
                else if (_focused == visual)
                {
                    Unfocus();
                }
                args.Result = true;
            };
        }

        #endregion

        #region Commands

        /// <summary>Carries out one typed command and waits until the app is idle again.</summary>
        public async Task Run(string command)
        {
            lock (_lock)
            {
                _toasts.Clear();
            }
            MainThread.Post(() => Execute(command ?? ""));
            await WaitIdleAsync();
        }

        /// <summary>Waits until the main thread is idle: nothing queued, no request in flight, and no command running unless it waits for the user.</summary>
        public async Task WaitIdleAsync()
        {
            var started = DateTime.UtcNow;
            while (!MainThread.IsIdle(QuietTime, Dialogs.Count > 0))
            {
                if (DateTime.UtcNow - started > Timeout)
                {
                    Say("(the app is still busy)");
                    return;
                }
                await Task.Delay(10);
            }
        }

        /// <summary>Answers the top dialog (a button's text, or the text for a prompt or question).</summary>
        public Task Answer(string text) => Run("answer " + text);

        /// <summary>The number of screens written so far (the console prints the screen after a command that printed none).</summary>
        public int PrintCount => _printCount;

        private void Execute(string line)
        {
            if (_sleeping)
            {
                // The user opens the app again.
                _sleeping = false;
                Application.Current?.SendResume();
            }

            var top = Dialogs.LastOrDefault();
            if (top != null && top.Kind == "Question" && !line.StartsWith("answer ") && line != "back" && line != "quit")
            {
                // A device feature asked; the typed line is the answer.
                Reply(top, line);
                return;
            }

            var trimmed = line.Trim();
            var space = trimmed.IndexOf(' ');
            var verb = (space < 0 ? trimmed : trimmed.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : trimmed.Substring(space + 1);

            switch (verb)
            {
                case "":
                    return;
                case "tap":
                    Act(rest, a => a.Tap, "tap");
                    return;
                case "long":
                    Act(rest, a => a.LongPress, "long-press");
                    return;
                case "type":
                    {
                        var (action, text) = Target(rest, a => a.Type, "type into");
                        action?.Type(text);
                        return;
                    }
                case "enter":
                    Act(rest, a => a.Enter, "press enter in");
                    return;
                case "pick":
                    {
                        var (action, text) = Target(rest, a => a.Pick, "pick in");
                        action?.Pick(text);
                        return;
                    }
                case "refresh":
                    Act(rest, a => a.Refresh, "pull to refresh");
                    return;
                case "back":
                    Back();
                    return;
                case "tab":
                    SelectTab(rest);
                    return;
                case "answer":
                    if (top == null)
                    {
                        Say("(no dialog to answer)");
                        return;
                    }
                    Reply(top, rest);
                    return;
                case "notify":
                    OnNotification(rest);
                    return;
                case "screen":
                    Output(Environment.NewLine + Render().Text);
                    _printCount++;
                    return;
                case "quit":
                    HasQuit = true;
                    Application.Current?.SendSleep();
                    return;
                case "help":
                    Say("commands: tap N | long N | type N text | enter N | pick N item | refresh N | back | tab Name | answer text | notify ID | screen | quit");
                    return;
                default:
                    Say("(unknown command '" + verb + "'; type help)");
                    return;
            }
        }

        private void Reply(PhoneDialog dialog, string text)
        {
            if (!dialog.Answer(text))
            {
                Say("(answer one of: " + string.Join(" | ", dialog.Buttons) + ")");
                return;
            }
            lock (_lock)
            {
                _dialogs.Remove(dialog);
            }
        }

        private void Act(string number, Func<PhoneAction, Action> what, string verb)
        {
            var (action, _) = Target(number, what, verb);
            if (action != null)
            {
                what(action)();
            }
        }

        /// <summary>The numbered element of the last screen drawn and the text after its number.</summary>
        private (PhoneAction, string) Target<T>(string rest, Func<PhoneAction, T> has, string verb) where T : class
        {
            var parts = rest.Split(new[] { ' ' }, 2);
            var screen = _lastScreen ?? Render();
            if (!int.TryParse(parts[0], out var number) || number < 1 || number > screen.Actions.Count)
            {
                Say("(no element " + parts[0] + " on the screen)");
                return (null, null);
            }
            if (Dialogs.Count > 0)
            {
                Say("(a dialog is open: answer it or press back)");
                return (null, null);
            }
            var action = screen.Actions[number - 1];
            if (has(action) == null)
            {
                Say("(cannot " + verb + " element " + number + ": " + action.Text + ")");
                return (null, null);
            }
            return (action, parts.Length > 1 ? parts[1] : "");
        }

        /// <summary>The hardware back button.</summary>
        private void Back()
        {
            var top = Dialogs.LastOrDefault();
            if (top != null)
            {
                top.Dismiss();
                lock (_lock)
                {
                    _dialogs.Remove(top);
                }
                return;
            }

            // Rg.Plugins.Popup: the top popup gets the back button, and closes unless it keeps it.
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    _ = PopupNavigation.Instance.PopAsync();
                }
                return;
            }

            var application = Application.Current;
            if (application?.MainPage == null)
            {
                return;
            }
            var modal = application.MainPage.Navigation.ModalStack.LastOrDefault();
            var root = modal ?? application.MainPage;
            if (root.SendBackButtonPressed())
            {
                return;
            }
            if (modal != null)
            {
                _ = application.MainPage.Navigation.PopModalAsync();
                return;
            }

            // Nothing took the back button: Android closes the activity and the app goes to the background.
            Say("(the app goes to the background; the next command opens it again)");
            _sleeping = true;
            application.SendSleep();
        }

        private void SelectTab(string name)
        {
            if (Dialogs.Count > 0)
            {
                Say("(a dialog is open: answer it or press back)");
                return;
            }
            var screen = _lastScreen ?? Render();
            var tab = screen.Actions.FirstOrDefault(a => a.TabName != null && string.Equals(a.TabName.Trim(), name.Trim(), StringComparison.CurrentCultureIgnoreCase));
            if (tab == null)
            {
                Say("(no tab '" + name + "'; tabs: " + string.Join(", ", screen.Actions.Where(a => a.TabName != null).Select(a => a.TabName)) + ")");
                return;
            }
            tab.Tap();
        }

        /// <summary>A tap on a shell's bottom tab: a new tab is proposed to the shell; the current one goes back to its root.</summary>
        internal static void SelectShellTab(Shell shell, ShellSection section)
        {
            var item = shell.CurrentItem;
            if (item.CurrentItem == section)
            {
                _ = section.Navigation.PopToRootAsync();
                return;
            }
            ((IShellItemController)item).ProposeSection(section, true);
        }

        internal void FocusOn(VisualElement element)
        {
            if (_focused == element)
            {
                return;
            }
            Unfocus();
            _focused = element;
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        private void Unfocus()
        {
            var focused = _focused;
            _focused = null;
            focused?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>The keyboard: the field gets the focus and the text (as far as its maximum length allows).</summary>
        internal void TypeInto(InputView input, string text)
        {
            if (input.IsReadOnly)
            {
                Say("(that field is read-only)");
                return;
            }
            FocusOn(input);
            if (input.MaxLength >= 0 && text.Length > input.MaxLength)
            {
                text = text.Substring(0, input.MaxLength);
            }
            input.SetValueFromRenderer(InputView.TextProperty, text);
        }

        internal void PickIn(Picker picker, string text)
        {
            var index = picker.Items.ToList().FindIndex(item => string.Equals(item?.Trim(), text.Trim(), StringComparison.CurrentCultureIgnoreCase));
            if (index < 0 && int.TryParse(text, out var number) && number >= 1 && number <= picker.Items.Count)
            {
                index = number - 1;
            }
            if (index < 0)
            {
                Say("(no item '" + text + "' in the picker)");
                return;
            }
            picker.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
        }

        internal void SelectItem(SelectableItemsView view, object item)
        {
            if (!view.IsEnabled)
            {
                Say("(that list is disabled)");
                return;
            }
            if (view.SelectionMode == SelectionMode.Multiple)
            {
                var selected = view.SelectedItems.ToList();
                if (!selected.Remove(item))
                {
                    selected.Add(item);
                }
                view.UpdateSelectedItems(selected);
            }
            else
            {
                view.SelectedItem = item;
            }
        }

        /// <summary>The camera of the barcode scanner is shown the picture in an image file.</summary>
        internal async void ShowPictureToScanner(ZXingScannerView scanner, string path)
        {
            try
            {
                var result = await scanner.ScanPictureAsync(path.Trim());
                Say(result == null ? "(the scanner found no barcode)" : "(the scanner read " + result.BarcodeFormat + ": " + result.Text + ")");
            }
            catch (Exception ex)
            {
                Say("(the scanner could not read the picture: " + ex.Message + ")");
            }
        }

        #endregion

        #region Device

        /// <summary>Shows a line from the phone (Xamarin.Essentials.Phone.Say).</summary>
        public void Say(string text)
        {
            lock (_lock)
            {
                _said.Add(text);
            }
            Output(text);
        }

        /// <summary>Asks the user (Xamarin.Essentials.Phone.AskAsync): the next typed line is the answer; back answers empty.</summary>
        public Task<string> AskAsync(string question)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            AddDialog(new PhoneDialog
            {
                Kind = "Question",
                Message = question,
                Buttons = new string[0],
                Answer = text =>
                {
                    answer.TrySetResult(text);
                    return true;
                },
                Dismiss = () => answer.TrySetResult(""),
            });
            return answer.Task;
        }

        #endregion
    }
}
