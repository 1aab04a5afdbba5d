/*
 * Example: LedDemo <LEDControlDevice_VID in hex>. Lists the controllers of that VID, sets each to a
 * solid colour and reads it back, prints a gradient, and loads the GUID plugin.
 */
using System;
using System.Windows.Media;
using ElmeZa.UI.Driver;

namespace LedDemo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var vid = args.Length > 0 ? args[0] : "";
            var led = new LedSdkService(() => vid);
            if (!led.GetDevice(out var devs))
            {
                Console.Error.WriteLine($"No LED controller found for VID '{vid}'.");
                return 1;
            }

            foreach (var dev in devs)
            {
                led.GetProperty(dev, "LedCount", out int[] count);
                led.EnableLedSolidColorMode(dev, Color.FromRgb(0, 128, 255));
                led.GetProperty(dev, "Mode", out string[] mode);
                led.GetProperty(dev, "Colors", out string[] colors);
                Console.WriteLine($"{dev}: {string.Join(",", count)} LEDs, Mode={string.Join(",", mode)}, Colors={string.Join(",", colors)}");
            }

            led.GetLedColorLerp(Color.FromRgb(255, 0, 0), Color.FromRgb(0, 0, 255), out var gradient);
            Console.WriteLine("Gradient: " + string.Join(" ", gradient));
            Console.WriteLine("GUID plugin: " + PluginLoader.LoadGuidProvider().GetType().FullName);
            led.Dispose();
            return 0;
        }
    }
}
