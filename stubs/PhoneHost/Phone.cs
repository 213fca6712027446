// Stand-in for the phone, which doesn't exist here: it does the part of Android and MAUI's platform
// layer that the app needs. It starts the app as MainApplication does, through
// MauiProgram.CreateMauiApp(), gives it a main thread, storage, a position, a camera and the
// permission prompts of a user who allows, and takes taps as typed commands (Do).
using System.Reflection;
using BarcodeScanning;
using HarmonyLib;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Devices.Sensors;

namespace PhoneHost;

public sealed class Phone : IDisposable
{
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    static bool permissionsPatched;

    public PhoneLoop Loop { get; } = new();
    public PhoneGeolocation Geolocation { get; } = new();
    public Window? Window { get; private set; }
    readonly List<string> output = [];
    TaskCompletionSource<bool>? pendingAlert;
    Page? shownRoot, shownPage;

    /// <summary>Raised with every line the phone prints.</summary>
    public event Action<string>? Printed;

    /// <param name="folder">where the phone keeps what the app saves</param>
    /// <param name="backend">the backend's address, handed to Communications.BaseUrl</param>
    public Phone(string folder, string backend, Location? position = null)
    {
        Geolocation.Position = position;
        var storage = new PhoneStorage(folder);
        Call(typeof(Preferences), "SetDefault", storage);
        Call(typeof(SecureStorage), "SetDefault", storage);
        Call(typeof(Microsoft.Maui.Devices.Sensors.Geolocation), "SetDefault", Geolocation);
        DispatcherProvider.SetCurrent(Loop);
        Call(typeof(MainThread), "SetCustomImplementation", new Func<bool>(() => !Loop.IsDispatchRequired), new Action<Action>(a => Loop.Dispatch(a)));
        DependencyService.Register<IFontNamedSizeService, PhoneFontSizes>();
        AllowPermissions();
        EvveLin.Services.Communications.BaseUrl = backend;
        Loop.Crashed += e => Print($"!! crash: {e.GetType().Name}: {e.Message}");
        Loop.Ran += Watch;
    }

    static void Call(Type type, string method, params object[] args) => type.GetMethod(method, Hidden)!.Invoke(null, args);

    /// <summary>The phone's permission prompts, answered as a user who allows.</summary>
    static void AllowPermissions()
    {
        if (permissionsPatched)
            return;
        permissionsPatched = true;
        var harmony = new Harmony("phone.permissions");
        var permission = typeof(Permissions.BasePlatformPermission);
        var granted = new HarmonyMethod(typeof(Phone).GetMethod(nameof(Granted), Hidden));
        harmony.Patch(permission.GetMethod(nameof(Permissions.BasePlatformPermission.CheckStatusAsync)), prefix: granted);
        harmony.Patch(permission.GetMethod(nameof(Permissions.BasePlatformPermission.RequestAsync)), prefix: granted);
        harmony.Patch(permission.GetMethod(nameof(Permissions.BasePlatformPermission.ShouldShowRationale)), prefix: new HarmonyMethod(typeof(Phone).GetMethod(nameof(NoRationale), Hidden)));
    }

    static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }

    static bool NoRationale(ref bool __result)
    {
        __result = false;
        return false;
    }

    /// <summary>Starts the app as Android's MainApplication does, and shows its window.</summary>
    public void Start() => Loop.Invoke(() =>
    {
        var mauiApp = EvveLin.MauiProgram.CreateMauiApp();
        var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        app.DescendantAdded += (_, e) => { if (e.Element is Page page) page.IsPlatformEnabled = true; };
        app.PageAppearing += (_, page) => page.IsPlatformEnabled = true;
        var window = (Window)((IApplication)app).CreateWindow(null);
        var handler = new PhoneWindowHandler();
        handler.SetMauiContext(new MauiContext(new PhoneServices(mauiApp.Services, Alert)));
        window.Handler = handler;
        Window = window;
        Watch();
        return 0;
    });

    /// <summary>After every action of the loop: what the platform does when the window's page changes.</summary>
    void Watch()
    {
        var root = Window?.Page;
        if (root == null)
            return;
        if (root != shownRoot)
        {
            shownRoot = root;
            var alerts = typeof(Window).GetProperty("AlertManager", Hidden)!.GetValue(Window)!;
            alerts.GetType().GetMethod("Subscribe")!.Invoke(alerts, null);
            root.IsPlatformEnabled = true;
        }
        // Shell builds a content's page only through its renderer; a page that navigates on as it
        // appears has the next one built too.
        for (IShellContentController? built = null; root is Shell { CurrentItem.CurrentItem.CurrentItem: IShellContentController content } && content != built; built = content)
            content.GetOrCreateContent().IsPlatformEnabled = true;
        var page = Screen;
        if (page != shownPage)
        {
            shownPage = page;
            Print($"== {page?.GetType().Name}");
        }
    }

    /// <summary>The page on screen.</summary>
    public Page? Screen => Loop.Invoke(() =>
    {
        var root = Window?.Page;
        if (root?.Navigation.ModalStack.Count > 0)
            root = root.Navigation.ModalStack[^1];
        return root switch
        {
            Shell shell => shell.CurrentPage,
            NavigationPage navigation => navigation.CurrentPage,
            _ => root,
        };
    });

    Task<bool> Alert(Page page, AlertArguments alert)
    {
        if (alert.Accept == null || alert.Cancel == null)
        {
            Print($"[{alert.Title}] {alert.Message}");
            return Task.FromResult(false);
        }
        Print($"[{alert.Title}] {alert.Message} (yes: {alert.Accept}, no: {alert.Cancel})");
        pendingAlert = new TaskCompletionSource<bool>();
        return pendingAlert.Task;
    }

    void Print(string line)
    {
        lock (output)
            output.Add(line);
        Printed?.Invoke(line);
    }

    /// <summary>What the phone has printed so far.</summary>
    public string[] Output
    {
        get { lock (output) return [.. output]; }
    }

    /// <summary>Runs one command of the touchscreen: show, type, tap, pick, tab, scan, yes, no.</summary>
    public void Do(string command)
    {
        var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        try
        {
            Loop.Invoke(() =>
            {
                Run(words);
                return 0;
            });
        }
        catch (Exception e)
        {
            Print($"?? {e.Message}");
        }
    }

    void Run(string[] words)
    {
        string Arg(int i) => words.Length > i ? words[i] : throw new ArgumentException($"{words[0]} needs more words");
        var rest = string.Join(' ', words.Skip(1));
        switch (words[0])
        {
            case "show":
                foreach (var line in Describe())
                    Print(line);
                break;
            case "type":
                ((InputView)Find(Arg(1))).Text = words.Length > 2 ? words[2] : "";
                break;
            case "tap":
                Tap(Find(Arg(1)));
                break;
            case "pick":
                Pick(Find(Arg(1)), int.Parse(Arg(2)));
                break;
            case "tab":
                var shell = Window?.Page as Shell ?? throw new InvalidOperationException("no tabs on screen");
                var item = ShellItems(shell).FirstOrDefault(i => i.Title == rest) ?? throw new InvalidOperationException($"no tab {rest}");
                ((IShellController)shell).OnFlyoutItemSelected(item);
                break;
            case "scan":
                var camera = Views(Screen!).OfType<CameraView>().FirstOrDefault() ?? throw new InvalidOperationException("no camera on screen");
                if (!camera.See(rest))
                    Print("(the camera is off)");
                break;
            case "yes" or "no":
                var alert = pendingAlert ?? throw new InvalidOperationException("no question on screen");
                pendingAlert = null;
                alert.SetResult(words[0] == "yes");
                break;
            default:
                throw new ArgumentException($"unknown command {words[0]}");
        }
    }

    static IEnumerable<Element> Views(Element element) =>
        new[] { element }.Concat(((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Views));

    static bool Visible(Element? element) => element is not VisualElement visual || (visual.IsVisible && Visible(visual.Parent));

    /// <summary>The named element of the page on screen, if it is visible.</summary>
    public Element Find(string name) => Loop.Invoke(() =>
        Views(Screen!).FirstOrDefault(e => e.StyleId == name && Visible(e)) ?? throw new InvalidOperationException($"no {name} on screen"));

    /// <summary>The shell's visible tabs and flyout items.</summary>
    static IEnumerable<BaseShellItem> ShellItems(Shell shell) =>
        shell.Items.SelectMany(i => i is TabBar ? i.Items.Cast<BaseShellItem>() : [i]).Where(i => i.IsVisible && i is not ShellSection { Items: [{ IsVisible: false }] });

    static void Tap(Element element)
    {
        if (element is VisualElement { IsEnabled: false })
            throw new InvalidOperationException($"{element.StyleId} is disabled");
        switch (element)
        {
            case Button button:
                button.SendClicked();
                break;
            case ImageButton imageButton:
                imageButton.SendClicked();
                break;
            case CheckBox checkBox:
                checkBox.IsChecked = !checkBox.IsChecked;
                break;
            case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap:
                typeof(TapGestureRecognizer).GetMethod("SendTapped", Hidden)!.Invoke(tap, [view, new Func<IElement, Point?>(_ => null)]);
                break;
            default:
                throw new InvalidOperationException($"{element.StyleId} can't be tapped");
        }
    }

    static void Pick(Element element, int index)
    {
        switch (element)
        {
            case Picker picker:
                picker.SelectedIndex = index < picker.Items.Count ? index : throw new ArgumentOutOfRangeException(nameof(index));
                break;
            case SelectableItemsView { SelectionMode: SelectionMode.Multiple } list:
                list.SelectedItems.Add(Items(list)[index]);
                break;
            case SelectableItemsView list:
                list.SelectedItem = Items(list)[index];
                break;
            default:
                throw new InvalidOperationException($"{element.StyleId} is not a list");
        }
    }

    static List<object> Items(ItemsView list) => list.ItemsSource?.Cast<object>().ToList() ?? [];

    /// <summary>The text that an item of a list shows, through the list's own item template.</summary>
    static string ItemText(ItemsView list, object item)
    {
        if (list.ItemTemplate?.CreateContent() is not View view)
            return item.ToString() ?? "";
        view.BindingContext = item;
        return string.Join(" | ", Views(view).Select(Text).Where(t => !string.IsNullOrEmpty(t)));
    }

    static string? Text(Element element) => element switch
    {
        Label label => label.Text?.Replace("\n", " "),
        Button button => button.Text,
        Entry { IsPassword: true } entry => new string('*', entry.Text?.Length ?? 0),
        InputView input => input.Text,
        CheckBox checkBox => checkBox.IsChecked ? "[x]" : "[ ]",
        Picker picker => picker.SelectedItem == null ? $"({picker.Title})" : picker.Items[picker.SelectedIndex],
        WebView { Source: UrlWebViewSource source } => source.Url,
        _ => null,
    };

    /// <summary>The page on screen: its type, each named visible element with its text or value, the items of its lists.</summary>
    public List<string> Describe() => Loop.Invoke(() =>
    {
        var page = Screen;
        var lines = new List<string> { $"-- {page?.GetType().Name}" };
        if (Window?.Page is Shell shell && page != null && shell.Navigation.ModalStack.Count == 0)
            lines.Add("tabs: " + string.Join(" | ", ShellItems(shell).Select(i => i.Title)));
        foreach (var element in page == null ? [] : Views(page).Skip(1).Where(e => !string.IsNullOrEmpty(e.StyleId) && Visible(e)))
        {
            lines.Add($"  {element.StyleId}: {Text(element)}".TrimEnd(' ', ':'));
            if (element is Picker picker)
                lines.AddRange(picker.Items.Select((text, i) => $"    {i}. {text}"));
            if (element is ItemsView list)
                lines.AddRange(Items(list).Select((item, i) => $"    {i}. {ItemText(list, item)}"));
        }
        return lines;
    });

    /// <summary>Waits until the phone prints a line holding text, from the line numbered from on, and returns it.</summary>
    public string WaitFor(string text, int from = 0, int seconds = 20)
    {
        for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(20))
        {
            var line = Output.Skip(from).FirstOrDefault(l => l.Contains(text));
            if (line != null)
                return line;
        }
        throw new TimeoutException($"the phone never printed \"{text}\"; it printed:\n{string.Join('\n', Output)}");
    }

    /// <summary>
    /// Waits until the app has settled: the loop has been idle for the given time and none of the
    /// app's async handlers is still running, or the loop has been idle for two seconds (a handler
    /// waiting for an answer).
    /// </summary>
    public void Settle(int milliseconds = 150)
    {
        for (Thread.Sleep(milliseconds); ; Thread.Sleep(20))
        {
            var quiet = (DateTime.Now - Loop.LastRun).TotalMilliseconds;
            if (Loop.Pending == 0 && quiet >= milliseconds && (Loop.Operations == 0 || quiet >= 2000))
                return;
        }
    }

    public void Dispose() => Loop.Stop();

    /// <summary>The window's platform part, which this phone has none of.</summary>
    sealed class PhoneWindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, PhoneWindowHandler>())
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>The app's services, with the phone's alert dialog added.</summary>
    sealed class PhoneServices(IServiceProvider services, Func<Page, AlertArguments, Task<bool>> alert) : IServiceProvider, IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) => services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            serviceKey as string == "Microsoft.Maui.Controls.DisplayAlert" ? alert : (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"no service {serviceType}");
    }
}
