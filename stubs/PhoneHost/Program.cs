// The phone stand-in's console: it starts the app and reads the touchscreen's commands, one a line.
// EVVELIN_BACKEND: the backend's address; EVVELIN_PHONE: the phone's folder;
// EVVELIN_POSITION: "latitude,longitude" of the phone (unset: no fix).
using System.Globalization;
using Microsoft.Maui.Devices.Sensors;
using PhoneHost;

var position = Environment.GetEnvironmentVariable("EVVELIN_POSITION")?.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
using var phone = new Phone(
    Environment.GetEnvironmentVariable("EVVELIN_PHONE") ?? Path.Combine(Path.GetTempPath(), "evvelin-phone"),
    Environment.GetEnvironmentVariable("EVVELIN_BACKEND") ?? "http://127.0.0.1:5080",
    position == null ? null : new Location(position[0], position[1]));
phone.Printed += Console.WriteLine;
phone.Start();
phone.Settle();
for (string? line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
{
    phone.Do(line);
    phone.Settle();
}
