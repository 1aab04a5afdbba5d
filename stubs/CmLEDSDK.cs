/*
 * Stand-in for the vendor's CmLEDSDK and the USB LED controllers it drives, neither of which can
 * be had here. The controllers are simulated in memory from the environment variable
 * CMLEDSDK_DEVICES, read at Initialize: comma-separated VID:LEDCOUNT entries, VID in hex, e.g.
 * "079D:8,079D:12,1A2B:4". Each controller keeps its mode, dwell time and colours.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace ElmeZa.UI.Driver.CmLED
{
    public sealed class CmLEDSDK : ICmLEDSDK
    {
        private sealed class Device
        {
            public int LedCount;
            public string Mode = "Off";
            public int DwellTime;
            public Color[] Colors = Array.Empty<Color>();
        }

        /// <summary>The controllers of the initialized VID; null while not initialized.</summary>
        private Dictionary<Guid, Device>? _devices;

        public bool Initialize(int vid)
        {
            var devices = new Dictionary<Guid, Device>();
            var entries = (Environment.GetEnvironmentVariable("CMLEDSDK_DEVICES") ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            for (int i = 0; i < entries.Length; i++)
            {
                var parts = entries[i].Split(':');
                var count = int.Parse(parts[1], CultureInfo.InvariantCulture);
                // The GUID is built from the entry's position, VID and count, so the same entry
                // always gets the same GUID.
                if (int.Parse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture) == vid)
                    devices[new Guid(i, (short)vid, (short)count, new byte[8])] = new Device { LedCount = count };
            }
            _devices = devices.Count > 0 ? devices : null;
            return _devices != null;
        }

        public bool Deinitialize()
        {
            if (_devices == null) return false;
            _devices = null;
            return true;
        }

        public bool GetDevice(out Guid[] devUid)
        {
            devUid = _devices?.Keys.ToArray() ?? Array.Empty<Guid>();
            return _devices != null;
        }

        public bool GetProperty(Guid devUid, string prop, out int[] dat)
        {
            var dev = Find(devUid);
            int[]? val = dev == null ? null : prop switch
            {
                "LedCount" => new[] { dev.LedCount },
                "DwellTime" => new[] { dev.DwellTime },
                _ => null,
            };
            dat = val ?? Array.Empty<int>();
            return val != null;
        }

        public bool GetProperty(Guid devUid, string prop, out string[] dat)
        {
            var dev = Find(devUid);
            string[]? val = dev == null ? null : prop switch
            {
                "Mode" => new[] { dev.Mode },
                "Colors" => dev.Colors.Select(c => c.ToString()).ToArray(),
                _ => null,
            };
            dat = val ?? Array.Empty<string>();
            return val != null;
        }

        /// <summary>Gives only the entries of the property at the indices in inDat.</summary>
        public bool GetProperty(Guid devUid, string prop, out string[] outDat, params int[] inDat)
        {
            outDat = Array.Empty<string>();
            if (!GetProperty(devUid, prop, out string[] all) || inDat.Any(i => i < 0 || i >= all.Length)) return false;
            outDat = inDat.Select(i => all[i]).ToArray();
            return true;
        }

        public bool DisableLed(Guid devUid) => SetMode(devUid, "Off", null);

        public bool EnableLedSolidColorMode(Guid devUid, Color color) => SetMode(devUid, "Solid", new[] { color });

        public bool EnableLedSequentialMode(Guid devUid, int dwellTime, Color[] colors)
            => SetMode(devUid, "Sequential", colors, dwellTime);

        public bool EnableLedZigzagMode(Guid devUid, int dwellTime, Color[] colors)
            => SetMode(devUid, "Zigzag", colors, dwellTime);

        public bool EnableLedAudioReactiveMode(Guid devUid, Color[] colors) => SetMode(devUid, "AudioReactive", colors);

        /// <summary>
        /// One colour per LED of the largest controller, from color1 to color2, each channel
        /// interpolated linearly and rounded.
        /// </summary>
        public bool GetLedColorLerp(Color color1, Color color2, out Color[] colors)
        {
            colors = Array.Empty<Color>();
            if (_devices == null) return false;
            int n = _devices.Values.Max(d => d.LedCount);
            colors = Enumerable.Range(0, n).Select(i =>
            {
                double t = n > 1 ? (double)i / (n - 1) : 0;
                byte Lerp(byte a, byte b) => (byte)Math.Round(a + (b - a) * t);
                return Color.FromArgb(Lerp(color1.A, color2.A), Lerp(color1.R, color2.R), Lerp(color1.G, color2.G), Lerp(color1.B, color2.B));
            }).ToArray();
            return true;
        }

        private Device? Find(Guid devUid)
            => _devices != null && _devices.TryGetValue(devUid, out var dev) ? dev : null;

        private bool SetMode(Guid devUid, string mode, Color[]? colors, int? dwellTime = null)
        {
            var dev = Find(devUid);
            if (dev == null) return false;
            dev.Mode = mode;
            dev.Colors = colors?.ToArray() ?? dev.Colors;
            dev.DwellTime = dwellTime ?? dev.DwellTime;
            return true;
        }
    }
}
