// Helpers of the tests: each test gets the backend stand-in, started on 127.0.0.1 with its data
// file, and a fresh phone that starts the app from MauiProgram.CreateMauiApp(), with the app's own
// static state as empty as in a new process. MAUI's state is static, so the tests run one by one.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using EvveLin.Services;
using PhoneHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvveLin.Tests;

public sealed class Backend : IDisposable
{
    static readonly string Dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Backend/bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0/Backend.dll"));
    readonly List<string> output = [];
    Process? process;

    public string Url { get; }

    public Backend()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Start();
    }

    void Start()
    {
        process = Process.Start(new ProcessStartInfo("dotnet", [Dll, "--urls", Url]) { RedirectStandardOutput = true })!;
        process.OutputDataReceived += (_, e) => { lock (output) output.Add(e.Data ?? ""); };
        process.BeginOutputReadLine();
        WaitFor("Now listening");
    }

    /// <summary>A restart forgets the tokens it issued and what the calls added.</summary>
    public void Restart()
    {
        Dispose();
        Start();
    }

    public void WaitFor(string text)
    {
        for (var until = DateTime.Now.AddSeconds(30); DateTime.Now < until; Thread.Sleep(20))
            lock (output)
                if (output.Any(l => l.Contains(text)))
                    return;
        lock (output)
            throw new TimeoutException($"the backend never printed \"{text}\"; it printed:\n{string.Join('\n', output)}");
    }

    public void Dispose()
    {
        process!.Kill(true);
        process.WaitForExit();
        lock (output)
            output.Clear();
    }
}

public abstract class AppTest : IDisposable
{
    public const string Alex = "alex@example.com", AlexPassword = "Gate-Key1";
    public const string Sam = "sam@example.com", SamPassword = "Sam-Pass3";
    public const string HarbourPassword = "Harbour-2";

    protected readonly Backend Backend = new();
    readonly string folder = Directory.CreateTempSubdirectory("evvelin-phone").FullName;
    protected Phone Phone;

    protected AppTest() => Phone = NewPhone();

    /// <summary>Turns the phone off and on again: what the app saved stays, its memory goes.</summary>
    protected void Restart()
    {
        Phone.Dispose();
        Phone = NewPhone();
    }

    Phone NewPhone()
    {
        var app = typeof(MauiProgram).Assembly;
        foreach (var property in app.GetType("EvveLin.Models.StaticData")!.GetProperties(BindingFlags.Public | BindingFlags.Static))
            property.SetValue(null, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
        ButtonDataStore.ClearItems();
        SiteDataStore.ClearItems();
        ReminderDataStore.ClearAsync();
        GeolocationService._location = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        var phone = new Phone(folder, Backend.Url);
        phone.Start();
        return phone;
    }

    /// <summary>Runs a command and, when one is given, waits for what it must print.</summary>
    protected string Do(string command, string? expect = null)
    {
        int from = Phone.Output.Length;
        Phone.Do(command);
        var line = expect == null ? "" : Phone.WaitFor(expect, from);
        Phone.Settle(150);
        return line;
    }

    /// <summary>Runs commands one after another, each after the app has settled.</summary>
    protected void Do(params string[] commands)
    {
        foreach (var command in commands)
            Do(command, null);
    }

    protected T Find<T>(string name) where T : Element => (T)Phone.Find(name);

    /// <summary>A named element of the page on screen, shown or hidden.</summary>
    protected T Named<T>(string name) where T : Element => Phone.Loop.Invoke(() => Screen.FindByName<T>(name));

    protected Page Screen => Phone.Screen!;

    /// <summary>Waits until a condition on the app, read on its main thread, holds.</summary>
    protected void Until(Func<bool> condition, int seconds = 20)
    {
        for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(20))
        {
            try
            {
                if (Phone.Loop.Invoke(condition))
                    return;
            }
            catch (InvalidOperationException)
            {
                // What the condition reads is not on screen yet.
            }
        }
        throw new TimeoutException($"the condition never held; the phone printed:\n{string.Join('\n', Phone.Output)}");
    }

    protected List<object> Items(string list) => Phone.Loop.Invoke(() => Find<ItemsView>(list).ItemsSource?.Cast<object>().ToList() ?? []);

    protected void ToSignIn(string email, int business)
    {
        Do($"type emailEntry {email}");
        Do("tap loginButton", "== SelectBusinessPage");
        Do($"pick businesses {business}");
        Do("tap loginButton", "== LoginPage");
    }

    /// <summary>Signs in and picks the site numbered site in the member's list.</summary>
    protected void SignIn(string email = Alex, int business = 0, string password = AlexPassword, int site = 0, bool remember = false)
    {
        ToSignIn(email, business);
        Do($"type passwordEntry {password}");
        if (remember)
            Do("tap rememberMeCheckBox");
        Do("tap loginButton", "== LocationsPage");
        Until(() => Items("ItemsListView").Count > 0);
        Do($"pick ItemsListView {site}", "== HomePage");
        Phone.Settle(300);
    }

    public void Dispose()
    {
        Phone.Dispose();
        Backend.Dispose();
        Directory.Delete(folder, true);
    }
}
