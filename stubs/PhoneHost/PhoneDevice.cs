// Part of the phone stand-in: the phone's storage and sensors. Preferences and SecureStorage are
// kept in one JSON file in the phone's folder, so a restart finds what the app saved; the position
// is the one the phone is given (null: no fix); named font sizes are the screen's.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;

namespace PhoneHost;

public sealed class PhoneStorage : IPreferences, ISecureStorage
{
    record Saved(Dictionary<string, string> Preferences, Dictionary<string, string> Secure);

    readonly string file;
    readonly Saved saved;

    public PhoneStorage(string folder)
    {
        Directory.CreateDirectory(folder);
        file = Path.Combine(folder, "phone-storage.json");
        saved = File.Exists(file) ? JsonSerializer.Deserialize<Saved>(File.ReadAllText(file))! : new Saved([], []);
    }

    void Save() => File.WriteAllText(file, JsonSerializer.Serialize(saved));

    /// <summary>
    /// Every sharedName argument is ignored in this stub, so all shared stores are one; MAUI keeps
    /// a separate store for each shared name.
    /// </summary>
    public bool ContainsKey(string key, string? sharedName = null) => saved.Preferences.ContainsKey(key);

    public void Remove(string key, string? sharedName = null)
    {
        saved.Preferences.Remove(key);
        Save();
    }

    public void Clear(string? sharedName = null)
    {
        saved.Preferences.Clear();
        Save();
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        saved.Preferences[key] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        Save();
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        saved.Preferences.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

    public Task<string?> GetAsync(string key) => Task.FromResult(saved.Secure.GetValueOrDefault(key));

    public Task SetAsync(string key, string value)
    {
        saved.Secure[key] = value;
        Save();
        return Task.CompletedTask;
    }

    bool ISecureStorage.Remove(string key)
    {
        var removed = saved.Secure.Remove(key);
        Save();
        return removed;
    }

    public void RemoveAll()
    {
        saved.Secure.Clear();
        Save();
    }
}

public sealed class PhoneGeolocation : IGeolocation
{
    /// <summary>Where the phone is; null when it has no fix.</summary>
    public Location? Position { get; set; }

    public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult(Position);
    public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Position);
    public bool IsListeningForeground => false;
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }
    /// <summary>
    /// Listening never starts in this stub and LocationChanged handlers are dropped, so a location
    /// comes only from polling Position; MAUI's geolocation can listen for changes.
    /// </summary>
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
    public void StopListeningForeground() { }
}

public sealed class PhoneFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 10 + 2 * (int)size;
}
