/*
 * Exercises LedSdkService against CmLEDSDK, whose controllers come from the CMLEDSDK_DEVICES
 * variable set in the static constructor, and against FakeSdk for failure paths. Each test builds
 * its own service, mostly through Open, which asserts that GetDevice succeeds for a VID string,
 * and then reads state back through GetProperty. The tests pin down when the VID delegate is read
 * and how Reset and Dispose change later calls. They also check that bad VIDs, thrown SDK
 * exceptions and a failed Deinitialize come back as false rather than as exceptions, with empty
 * out arrays where checked.
 */
using System;
using System.Linq;
using System.Windows.Media;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.CmLED;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class LedSdkServiceTests
    {
        // Set once and never changed, so test classes running in parallel cannot race on it.
        static LedSdkServiceTests()
            => Environment.SetEnvironmentVariable("CMLEDSDK_DEVICES", "079D:8,079D:12,1A2B:4");

        private static readonly Color Red = Color.FromRgb(255, 0, 0);
        private static readonly Color Blue = Color.FromRgb(0, 0, 255);
        private static readonly Color Green = Color.FromArgb(128, 0, 255, 0);

        /// <summary>
        /// The default VID has two entries in the variable, with 8 and 12 LEDs; asserting GetDevice
        /// here makes every test using Open fail early if initialization does.
        /// </summary>
        private static (LedSdkService led, Guid[] devs) Open(string vid = "079D")
        {
            var led = new LedSdkService(() => vid);
            Assert.True(led.GetDevice(out var devs));
            return (led, devs);
        }

        /// <summary>
        /// Asserts success of the string overload, so callers get data only for a known property of
        /// a listed controller.
        /// </summary>
        private static string[] Read(LedSdkService led, Guid dev, string prop)
        {
            Assert.True(led.GetProperty(dev, prop, out string[] dat));
            return dat;
        }

        [Fact]
        public void GetDevice_ListsTheControllersOfTheVid()
        {
            // Only entries whose hex VID matches are listed: two for 079D, one for 1A2B.
            Assert.Equal(2, Open("079D").devs.Length);
            Assert.Single(Open("1A2B").devs);
        }

        [Fact]
        public void GetProperty_ReadsNumbersAndText()
        {
            var (led, devs) = Open();
            // The controllers are expected in the order of their entries, 8 LEDs then 12; -1 would
            // mark a failed read.
            Assert.Equal(new[] { 8, 12 }, devs.Select(d => led.GetProperty(d, "LedCount", out int[] n) ? n[0] : -1));
            Assert.Equal(new[] { "Off" }, Read(led, devs[0], "Mode"));
            // An unknown property name gives false and an empty, not null, array.
            Assert.False(led.GetProperty(devs[0], "Brightness", out int[] none));
            Assert.Empty(none);
        }

        [Fact]
        public void GetProperty_WithInputs_GivesTheColoursAtThoseIndices()
        {
            var (led, devs) = Open();
            Assert.True(led.EnableLedAudioReactiveMode(devs[0], new[] { Red, Green, Blue }));
            // Indices 2 and 0 pick Blue then Red from the three stored colours, in the order
            // asked.
            Assert.True(led.GetProperty(devs[0], "Colors", out string[] picked, 2, 0));
            Assert.Equal(new[] { "#FF0000FF", "#FFFF0000" }, picked);
            // Index 3 is one past the last of three colours, so the whole call fails and no
            // partial result is given.
            Assert.False(led.GetProperty(devs[0], "Colors", out string[] outOfRange, 3));
            Assert.Empty(outOfRange);
        }

        [Fact]
        public void SolidColorAndDisable_SetTheModeReadBack()
        {
            var (led, devs) = Open();
            Assert.True(led.EnableLedSolidColorMode(devs[1], Green));
            Assert.Equal(new[] { "Solid" }, Read(led, devs[1], "Mode"));
            // Solid mode stores just the one colour, and its alpha of 128 reads back as 80 in
            // #AARRGGBB.
            Assert.Equal(new[] { "#8000FF00" }, Read(led, devs[1], "Colors"));

            Assert.True(led.DisableLed(devs[1]));
            Assert.Equal(new[] { "Off" }, Read(led, devs[1], "Mode"));
            // A GUID that is not among the listed controllers is refused.
            Assert.False(led.DisableLed(Guid.NewGuid()));
        }

        [Theory]
        [InlineData("Sequential")]
        [InlineData("Zigzag")]
        [InlineData("AudioReactive")]
        public void ColourModes_SetModeDwellTimeAndColours(string mode)
        {
            var (led, devs) = Open();
            var colors = new[] { Red, Blue };
            Assert.True(mode switch
            {
                "Sequential" => led.EnableLedSequentialMode(devs[0], 250, colors),
                "Zigzag" => led.EnableLedZigzagMode(devs[0], 250, colors),
                _ => led.EnableLedAudioReactiveMode(devs[0], colors),
            });
            Assert.Equal(new[] { mode }, Read(led, devs[0], "Mode"));
            Assert.Equal(new[] { "#FFFF0000", "#FF0000FF" }, Read(led, devs[0], "Colors"));
            Assert.True(led.GetProperty(devs[0], "DwellTime", out int[] dwell));
            // The audio-reactive call takes no dwell time, so the value 0 of a freshly initialized
            // controller remains.
            Assert.Equal(mode == "AudioReactive" ? 0 : 250, dwell[0]);
        }

        [Fact]
        public void GetLedColorLerp_GivesOneColourPerLedOfTheLargestController()
        {
            // The gradient length follows the largest controller, the 12-LED one, not the number
            // of controllers.
            var (led, _) = Open();
            Assert.True(led.GetLedColorLerp(Color.FromArgb(255, 0, 0, 0), Color.FromArgb(145, 110, 5, 220), out var colors));
            // 12 LEDs: step i of 11; 5 * 3 / 11 = 1.36 rounds to 1, 5 * 8 / 11 = 3.64 to 4.
            Assert.Equal(12, colors.Length);
            // Alpha falls by 110 over 11 steps, so 255 - 110 * 3 / 11 = 225 at index 3; red rises
            // to 110 * 3 / 11 = 30 exactly.
            Assert.Equal(Color.FromArgb(225, 30, 1, 60), colors[3]);
            Assert.Equal(Color.FromArgb(175, 80, 4, 160), colors[8]);
            // The ends equal the two input colours exactly, since t is 0 and 1 there.
            Assert.Equal(Color.FromArgb(255, 0, 0, 0), colors[0]);
            Assert.Equal(Color.FromArgb(145, 110, 5, 220), colors[11]);
        }

        [Fact]
        public void Reset_MakesTheNextCallReadTheVidAgain()
        {
            string vid = "079D";
            int reads = 0;
            // The counter records each time the service asks for the VID.
            var led = new LedSdkService(() => { reads++; return vid; });
            Assert.True(led.GetDevice(out var devs));
            Assert.True(led.DisableLed(devs[0]));
            // Both calls share one read, so the VID is taken once and kept until Reset.
            Assert.Equal(1, reads);

            Assert.True(led.Reset());
            // Changing the VID only matters because Reset made the next call ask again; 1A2B has
            // one controller.
            vid = "1A2B";
            Assert.True(led.GetDevice(out devs));
            Assert.Equal(2, reads);
            Assert.Single(devs);
        }

        [Fact]
        public void Dispose_RefusesEveryLaterCall()
        {
            var (led, devs) = Open();
            led.Dispose();
            // A second Dispose must not throw.
            led.Dispose();
            Assert.False(led.GetDevice(out var none));
            Assert.Empty(none);
            Assert.False(led.GetProperty(devs[0], "Mode", out string[] text));
            Assert.Empty(text);
            Assert.False(led.EnableLedSolidColorMode(devs[0], Red));
            // Reset after Dispose also fails, so a disposed service cannot be brought back.
            Assert.False(led.Reset());
        }

        [Theory]
        [InlineData("")]
        [InlineData("   ")]
        [InlineData("07XD")]
        public void EmptyBlankOrNonHexVid_FailsWithEmptyOut(string vid)
        {
            // Blank and non-hex strings must fail at GetDevice without throwing, and the out array
            // is still empty.
            var led = new LedSdkService(() => vid);
            Assert.False(led.GetDevice(out var devs));
            Assert.Empty(devs);
        }

        [Fact]
        public void Vid_WithSpacesAndHexPrefix_IsAccepted()
        {
            // Surrounding spaces and a 0x prefix are accepted before the hex is parsed.
            Assert.Equal(2, Open(" 0x079D ").devs.Length);
        }

        [Fact]
        public void FailedInitialize_IsTriedAgainOnTheNextCall()
        {
            string vid = "BEEF";
            var led = new LedSdkService(() => vid);
            // BEEF matches no entry in the variable, so initialization fails.
            Assert.False(led.GetDevice(out _));
            vid = "079d";
            // The failure is not remembered: the next call reads the VID again, and lowercase hex
            // matches 079D.
            Assert.True(led.GetDevice(out var devs));
            Assert.Equal(2, devs.Length);
        }

        [Fact]
        public void ThrowingSdkCall_GivesFalse()
        {
            // The second argument supplies the SDK object in place of CmLEDSDK.
            var led = new LedSdkService(() => "079D", () => new FakeSdk());
            // The exception from DisableLed is turned into false rather than passed on to the
            // caller.
            Assert.False(led.DisableLed(Guid.Empty));
            Assert.False(led.GetProperty(Guid.Empty, "Mode", out string[] dat));
            Assert.Empty(dat);
            // Earlier exceptions leave the service usable.
            Assert.True(led.GetDevice(out _));
        }

        [Fact]
        public void FailingDeinitialize_KeepsTheSdk()
        {
            int created = 0;
            var led = new LedSdkService(() => "079D", () => { created++; return new FakeSdk { DeinitializeResult = false }; });
            Assert.True(led.GetDevice(out _));
            // Deinitialize returning false makes Reset return false.
            Assert.False(led.Reset());
            Assert.True(led.GetDevice(out _));
            // The factory ran once, so the same SDK object was kept and used again.
            Assert.Equal(1, created);
        }

        /// <summary>Initializes for any VID, lists one device, fails Deinitialize on request and throws from every LED call.</summary>
        private sealed class FakeSdk : ICmLEDSDK
        {
            /// <summary>
            /// Set to false to make Reset fail.
            /// </summary>
            public bool DeinitializeResult = true;
            public bool Initialize(int vid) => true;
            public bool Deinitialize() => DeinitializeResult;
            public bool GetDevice(out Guid[] devUid) { devUid = new[] { Guid.Empty }; return true; }
            public bool GetProperty(Guid devUid, string prop, out int[] dat) => throw new NotSupportedException();
            public bool GetProperty(Guid devUid, string prop, out string[] dat) => throw new NotSupportedException();
            public bool GetProperty(Guid devUid, string prop, out string[] outDat, params int[] inDat) => throw new NotSupportedException();
            public bool DisableLed(Guid devUid) => throw new InvalidOperationException("device gone");
            public bool EnableLedSolidColorMode(Guid devUid, Color color) => throw new NotSupportedException();
            public bool EnableLedSequentialMode(Guid devUid, int dwellTime, Color[] colors) => throw new NotSupportedException();
            public bool EnableLedZigzagMode(Guid devUid, int dwellTime, Color[] colors) => throw new NotSupportedException();
            public bool EnableLedAudioReactiveMode(Guid devUid, Color[] colors) => throw new NotSupportedException();
            public bool GetLedColorLerp(Color color1, Color color2, out Color[] colors) => throw new NotSupportedException();
        }
    }
}
