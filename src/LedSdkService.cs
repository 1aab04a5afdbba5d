/*
 * Wraps one LED SDK object behind a single lock, so calls to it never overlap, and creates and
 * initializes it lazily on first use from a hex vendor ID read through a delegate. Every public
 * operation goes through WithSdkBool or WithSdkOut. These refuse calls after disposal, run
 * EnsureInitialized_NoLock, log failures and exceptions, and turn them into a false result. Reset
 * deinitializes, so the next call initializes again. Dispose deinitializes once and leaves the
 * service permanently unusable.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using ElmeZa.UI.Driver.CmLED;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.Driver
{
    public sealed class LedSdkService : IDisposable
    {
        /// <summary>
        /// Called on every initialization attempt, not once, so a changed VID setting is picked up
        /// after Reset or after a failed initialization.
        /// </summary>
        private readonly Func<string> _getVidHex;
        /// <summary>
        /// Defaults to constructing CmLEDSDK directly; a supplied factory lets another ICmLEDSDK
        /// implementation be used.
        /// </summary>
        private readonly Func<ICmLEDSDK> _factory;

        /// <summary>
        /// Assigned before Initialize runs but cleared again when it fails, so whenever the lock is
        /// free it is non-null only while the SDK is initialized.
        /// </summary>
        private ICmLEDSDK? _sdk;     // Initialize成功したらセットされる
        private bool _disposed;

        /// <summary>
        /// Guards _sdk and _disposed; initialization, every SDK call, Reset and Dispose all hold
        /// it.
        /// </summary>
        private readonly object _sync = new();

        public LedSdkService(Func<string> getVidHex, Func<ICmLEDSDK>? factory = null)
        {
            _getVidHex = getVidHex ?? throw new ArgumentNullException(nameof(getVidHex));
            _factory = factory ?? (() => new CmLEDSDK());
        }

        /// <summary>
        /// When the call fails, SetOut replaces the out array with an empty one, so a failed call
        /// never hands back null.
        /// </summary>
        public bool GetDevice(out Guid[] devUid)
            => WithSdkOut(sdk => (sdk.GetDevice(out Guid[] u), u), "GetDevice", out devUid)
                ? true
                : SetOut(out devUid, Array.Empty<Guid>());

        public bool GetProperty(Guid devUid, string prop, out int[] dat)
            => WithSdkOut(sdk => (sdk.GetProperty(devUid, prop, out int[] d), d), "GetProperty<int[]>", out dat)
                ? true
                : SetOut(out dat, Array.Empty<int>());

        public bool GetProperty(Guid devUid, string prop, out string[] dat)
            => WithSdkOut(sdk => (sdk.GetProperty(devUid, prop, out string[] d), d), "GetProperty<string[]>", out dat)
                ? true
                : SetOut(out dat, Array.Empty<string>());

        /// <summary>
        /// inDat is passed straight to the SDK as extra input arguments for the property query.
        /// </summary>
        public bool GetProperty(Guid devUid, string prop, out string[] outDat, params int[] inDat)
            => WithSdkOut(sdk => (sdk.GetProperty(devUid, prop, out string[] d, inDat), d), "GetProperty<string[]>(inDat)", out outDat)
                ? true
                : SetOut(out outDat, Array.Empty<string>());

        public bool DisableLed(Guid devUid)
            => WithSdkBool(sdk => sdk.DisableLed(devUid), "DisableLed");

        public bool EnableLedSolidColorMode(Guid devUid, Color color)
            => WithSdkBool(sdk => sdk.EnableLedSolidColorMode(devUid, color), "EnableLedSolidColorMode");

        public bool EnableLedSequentialMode(Guid devUid, int dwellTime, Color[] colors)
            => WithSdkBool(sdk => sdk.EnableLedSequentialMode(devUid, dwellTime, colors), "EnableLedSequentialMode");

        public bool EnableLedZigzagMode(Guid devUid, int dwellTime, Color[] colors)
            => WithSdkBool(sdk => sdk.EnableLedZigzagMode(devUid, dwellTime, colors), "EnableLedZigzagMode");

        public bool EnableLedAudioReactiveMode(Guid devUid, Color[] colors)
            => WithSdkBool(sdk => sdk.EnableLedAudioReactiveMode(devUid, colors), "EnableLedAudioReactiveMode");

        /// <summary>
        /// Still goes through WithSdkOut, so it triggers SDK initialization and yields an empty
        /// array if the VID cannot be read, parsed or initialized.
        /// </summary>
        public bool GetLedColorLerp(Color color1, Color color2, out Color[] colors)
            => WithSdkOut(sdk => (sdk.GetLedColorLerp(color1, color2, out Color[] c), c), "GetLedColorLerp", out colors)
                ? true
                : SetOut(out colors, Array.Empty<Color>());

        // --- Deinit / Reset / Dispose ---

        /// <summary>Deinitialize()相当</summary>
        public bool Reset()
        {
            // Returns false after disposal and true without touching the SDK when nothing is
            // initialized; if Deinitialize fails, _sdk is kept so a later Reset can retry.
            lock (_sync)
            {
                if (_disposed) return false;
                if (_sdk == null) return true;
                return Deinitialize_NoLock();
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed) return;

                // Unlike Reset, exceptions are swallowed here so disposal itself never throws.
                try
                {
                    if (_sdk != null)
                    {
                        if (!_sdk.Deinitialize())
                            LogHelper.Error("cmLEDSDK Deinitialize Failed. (Dispose)");
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"cmLEDSDK exception in Dispose: {ex}");
                }
                finally
                {
                    // Runs even when Deinitialize fails or throws, so Dispose never retries and
                    // every later call is refused.
                    _sdk = null;
                    _disposed = true;
                }
            }
        }

        // --- internal helpers ---

        private bool WithSdkBool(Func<ICmLEDSDK, bool> action, string actionName)
        {
            lock (_sync)
            {
                if (_disposed) { LogHelper.Error($"LedSdkService is disposed. ({actionName})"); return false; }
                if (!EnsureInitialized_NoLock(actionName)) return false;

                try
                {
                    // The null-forgiving operator relies on EnsureInitialized_NoLock returning
                    // true only after _sdk has been set.
                    var ok = action(_sdk!);
                    if (!ok) LogHelper.Error($"cmLEDSDK {actionName} Failed.");
                    return ok;
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"cmLEDSDK exception in {actionName}: {ex}");
                    return false;
                }
            }
        }

        private bool WithSdkOut<T>(Func<ICmLEDSDK, (bool ok, T val)> action, string actionName, out T value)
        {
            // try/catch の前に初期化
            value = default!;

            lock (_sync)
            {
                if (_disposed) { LogHelper.Error($"LedSdkService is disposed. ({actionName})"); return false; }
                if (!EnsureInitialized_NoLock(actionName)) return false;

                try
                {
                    // The delegate returns the SDK's success flag together with its out value,
                    // because a lambda cannot pass an out parameter through; value is assigned
                    // only when ok is true, so a failed call leaves it at default.
                    var (ok, v) = action(_sdk!);
                    if (!ok) { LogHelper.Error($"cmLEDSDK {actionName} Failed."); return false; }
                    value = v;
                    return true;
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"cmLEDSDK exception in {actionName}: {ex}");
                    return false;
                }
            }
        }

        private bool EnsureInitialized_NoLock(string caller)
        {
            // Once initialized, the VID delegate is not consulted again until Reset clears _sdk.
            if (_sdk != null) return true;

            string? vidHex = null;
            try
            {
                vidHex = _getVidHex();
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Get VID failed in {caller}: {ex}");
                return false;
            }

            if (string.IsNullOrWhiteSpace(vidHex))
            {
                LogHelper.Error($"LEDControlDevice_VID is empty. ({caller})");
                return false;
            }

            // NumberStyles.HexNumber rejects a "0x" prefix, so it is stripped first: " 0x1A2B "
            // trims to "0x1A2B", becomes "1A2B" and parses to 6699.
            vidHex = vidHex.Trim();
            if (vidHex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                vidHex = vidHex.Substring(2);

            // 例: "079D" / "0x079D" を 16進でパース
            if (!int.TryParse(vidHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var vidInt))
            {
                LogHelper.Error($"LEDControlDevice_VID parse failed: '{vidHex}'. ({caller})");
                return false;
            }

            try
            {
                // A new factory instance is created on every attempt, because each failure path
                // below resets _sdk to null.
                _sdk = _factory();
                if (_sdk == null)
                {
                    LogHelper.Error($"cmLEDSDK factory returned null. ({caller})");
                    return false;
                }

                if (!_sdk.Initialize(vidInt))
                {
                    // The X4 format prints the parsed value back as hex, e.g. 6699 as 1A2B.
                    LogHelper.Error($"cmLEDSDK Initialize Failed. VID=0x{vidInt:X4}. ({caller})");
                    _sdk = null;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"cmLEDSDK exception in Initialize (caller={caller}): {ex}");
                _sdk = null;
                return false;
            }
        }

        private bool Deinitialize_NoLock()
        {
            try
            {
                // On failure or exception _sdk is left set, so the service stays initialized and
                // later calls keep using the same SDK object.
                if (!_sdk!.Deinitialize())
                {
                    LogHelper.Error("cmLEDSDK Deinitialize Failed.");
                    return false;
                }
                _sdk = null;
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"cmLEDSDK exception in Deinitialize: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Always returns false, so each failure branch can assign its empty out value and yield
        /// the result in one expression.
        /// </summary>
        private static bool SetOut<T>(out T v, T value) { v = value; return false; }
    }
}
