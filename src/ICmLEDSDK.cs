/*
 * The LED SDK as LedSdkService sees it: the members it calls, each reporting success as a bool.
 * CmLEDSDK is the default implementation; LedSdkService's factory parameter can supply another.
 */
using System;
using System.Windows.Media;

namespace ElmeZa.UI.Driver.CmLED
{
    public interface ICmLEDSDK
    {
        bool Initialize(int vid);
        bool Deinitialize();
        bool GetDevice(out Guid[] devUid);
        bool GetProperty(Guid devUid, string prop, out int[] dat);
        bool GetProperty(Guid devUid, string prop, out string[] dat);
        bool GetProperty(Guid devUid, string prop, out string[] outDat, params int[] inDat);
        bool DisableLed(Guid devUid);
        bool EnableLedSolidColorMode(Guid devUid, Color color);
        bool EnableLedSequentialMode(Guid devUid, int dwellTime, Color[] colors);
        bool EnableLedZigzagMode(Guid devUid, int dwellTime, Color[] colors);
        bool EnableLedAudioReactiveMode(Guid devUid, Color[] colors);
        bool GetLedColorLerp(Color color1, Color color2, out Color[] colors);
    }
}
