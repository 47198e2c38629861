/*
 * Tests drive GPSEngine through its host calls, with "COM7" as a file in the data folder that Feed
 * appends NMEA lines to while the handler's background thread reads them. Each test writes both
 * config files with Start, initialises the plugin, feeds sentences, then polls with WaitFor until
 * the decoded value appears, because decoding happens on the reading thread. GPSEngine.GPS is
 * static, so Dispose stops it before the next test's constructor deletes and rewrites the folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using centrafuse.Plugins;
using CFPlugins;
using Xunit;

// GPSEngine.GPS and CFTools.AppDataPath are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GPSEngineTests
{
    public class GPSEngineTests : IDisposable
    {
        private const string Fix = "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,100.0,230394,003.1,W*63";
        private const string Satellites = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";
        private const string Mode = "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39";
        private const string NoFix = "$GPRMC,130000,V,,,,,,,230394,,*3C";

        private GPSEngine plugin;

        // GPSEngine.LogFilePath is fixed from AppDataPath when the class is first used, so every
        // test shares one data folder and clears it.
        static GPSEngineTests()
        {
            // A random folder under the temp path keeps runs apart; it is set once, before
            // GPSEngine is first touched.
            CFTools.AppDataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The expected strings, such as "48.117300" and the slash-separated time, are written
            // for the invariant culture, so they do not depend on the machine's culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        }

        public GPSEngineTests()
        {
            // The folder and COM7 are recreated for each test, so one test's fed lines never reach
            // another.
            if (Directory.Exists(CFTools.AppDataPath))
                Directory.Delete(CFTools.AppDataPath, true);
            Directory.CreateDirectory(Path.Combine(CFTools.AppDataPath, "System"));
            Directory.CreateDirectory(Path.Combine(CFTools.AppDataPath, "Plugins", "GPSEngine"));
            // The handler opens a port as the file of that name in the current folder, so port "7"
            // reads this COM7.
            Directory.SetCurrentDirectory(CFTools.AppDataPath);
            File.WriteAllText("COM7", "");
        }

        public void Dispose()
        {
            // The reading thread still holds COM7 open until it is stopped.
            GPSEngine.GPS.Stop();
            plugin.Dispose();
        }

        private void Start(string engine = "GPSENGINE", string port = "7", string metric = "True", string logEvents = "False", string delay = "False")
        {
            // NAVENGINE and GPSCOMPORT decide whether the port is opened; the theory below varies
            // them, while ENABLEMETRIC switches the units.
            File.WriteAllText(Path.Combine(CFTools.AppDataPath, "System", "config.xml"),
                "<APPCONFIG><NAVENGINE>" + engine + "</NAVENGINE><GPSCOMPORT>" + port + "</GPSCOMPORT><GPSBAUDRATE>4800</GPSBAUDRATE><ENABLEMETRIC>" + metric + "</ENABLEMETRIC></APPCONFIG>");
            File.WriteAllText(Path.Combine(CFTools.AppDataPath, "Plugins", "GPSEngine", "config.xml"),
                "<APPCONFIG><SKIN>Clean</SKIN><APPLANG>English</APPLANG><LOGEVENTS>" + logEvents + "</LOGEVENTS><ENABLEDELAYTURNON>" + delay + "</ENABLEDELAYTURNON><DELAYTURNON>500</DELAYTURNON></APPCONFIG>");
            plugin = new GPSEngine();
            plugin.CF_pluginInit();
        }

        private static void Feed(params string[] lines)
        {
            // The handler decodes a line only when it reaches '\n', so the last line needs its
            // trailing newline.
            File.AppendAllText("COM7", string.Join("\n", lines) + "\n");
        }

        private static void WaitFor(Func<bool> condition)
        {
            // The wait ends silently after five seconds; the assertion that follows then reports
            // the failure.
            var end = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < end)
            {
                // Pumping messages lets label updates queued with BeginInvoke run on this thread.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private string Data(string command)
        {
            return plugin.CF_pluginData(command, "");
        }

        [Fact]
        public void Start_OpensThePortAtOnce()
        {
            Start();

            Assert.True(GPSEngine.GPS.IsPortOpen);
        }

        [Fact]
        public void Start_WithDelay_OpensThePortAfterTheDelay()
        {
            Start(delay: "True");

            // The plugin config sets DELAYTURNON to 500, so the port is still closed right after
            // init.
            Assert.False(GPSEngine.GPS.IsPortOpen);
            WaitFor(() => GPSEngine.GPS.IsPortOpen);
            Assert.True(GPSEngine.GPS.IsPortOpen);
        }

        [Theory]
        [InlineData("GPSENGINE", "-1")]
        [InlineData("OTHERENGINE", "7")]
        [InlineData("GPSENGINE", "8")] // no COM8 file
        public void Start_WithoutPortOrAsOtherEngine_OpensNothing(string engine, string port)
        {
            // The fix is fed before Start, so it would be read at once if any port were opened.
            Feed(Fix);
            Start(engine, port);
            // This gives a reader time to run; none should, so the startup values remain.
            Thread.Sleep(300);

            Assert.False(GPSEngine.GPS.IsPortOpen);
            Assert.Equal("0", Data("LATITUDE"));
            Assert.Equal("N", Data("DIRECTION"));
        }

        [Fact]
        public void Data_GivesDecodedValuesInAnyCase()
        {
            Start();
            Feed(Fix, Satellites, Mode);
            // The mode sentence is fed last and the reader takes lines in order, so once 3DMODE is
            // 3 the other two are decoded as well.
            WaitFor(() => Data("3DMODE") == "3");

            // 4807.038 is 48 degrees and 7.038 minutes: 48 + 7.038 / 60 = 48.1173; 01131.000 gives
            // 11 + 31 / 60 = 11.516667.
            Assert.Equal("48.117300", Data("latitude"));
            Assert.Equal("11.516667", Data("Longitude"));
            // 22.4 knots is 41.48 km/h, expected as 41.
            Assert.Equal("41", Data("SPEED"));
            Assert.Equal("E", Data("direction"));
            // The date and time fields are joined and read as ddMMyyHHmmss in UTC.
            Assert.Equal("03/23/1994 12:35:19", Data("GpsTime"));
            Assert.Equal("8", Data("LOCKEDSATELLITES"));
            Assert.Equal("545", Data("altitude"));
            Assert.Equal("FixAcquired", Data("DATASTATUS"));
            Assert.Equal("", Data("ETA"));
            Assert.Equal("", Data("DESTCITY"));
            Assert.Equal("", Data("NOSUCHCOMMAND"));
        }

        [Fact]
        public void Data_AfterRmcWithoutFix_GivesStartupValuesWithTheSentenceTime()
        {
            Start();
            Feed(Fix);
            WaitFor(() => Data("SPEED") == "41");
            Feed(NoFix);
            // Status V makes HasGPSFix false, and the empty fields read as 0.
            WaitFor(() => Data("SPEED") == "0");

            Assert.Equal("0", Data("LATITUDE"));
            Assert.Equal("0", Data("LONGITUDE"));
            Assert.Equal("N", Data("DIRECTION"));
            Assert.Equal("FixLost", Data("DATASTATUS"));
            Assert.Equal("03/23/1994 13:00:00", Data("GPSTIME"));
        }

        [Fact]
        public void Data_WhenNotMetric_GivesMphAndFeet()
        {
            Start(metric: "False");
            Feed("$GPRMC,123519,A,4807.038,N,01131.000,E,010.0,100.0,230394,,",
                "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,100.0,M,46.9,M,,");
            WaitFor(() => Data("ALTITUDE") != "0");

            // 10 knots is 11.51 mph, expected as 12; 100 m is 328.08 feet, expected as 328.
            Assert.Equal("12", Data("SPEED"));
            Assert.Equal("328", Data("ALTITUDE"));
        }

        [Theory]
        [InlineData("359.0", "N")]
        [InlineData("22.0", "N")]
        [InlineData("23.0", "NE")]
        [InlineData("44.0", "NE")]
        [InlineData("90.0", "E")]
        public void Data_DirectionIsTheSectorCentredOnEachPoint(string course, string direction)
        {
            // Each point covers 45 degrees centred on it, so N reaches up to 22.5 and NE runs from
            // 22.5 to 67.5; 22 is N and 23 is NE.
            Start();
            Feed("$GPRMC,123519,A,4807.038,N,01131.000,E,010.0," + course + ",230394,,");
            WaitFor(() => Data("SPEED") != "0");

            Assert.Equal(direction, Data("DIRECTION"));
        }

        [Fact]
        public void NavGetInfo_GivesTheCachedStrings()
        {
            Start();
            Feed(Fix);
            WaitFor(() => plugin.CF_navGetInfo(CFNavInfo.Speed) == "41");

            Assert.Equal("41", plugin.CF_navGetInfo(CFNavInfo.Speed));
            Assert.Equal("48.117300", plugin.CF_navGetInfo(CFNavInfo.Latitude));
            Assert.Equal("", plugin.CF_navGetInfo(CFNavInfo.NextTurn));
        }

        [Fact]
        public void Screen_ShowsTheValuesOnTheSkinLabels()
        {
            Start();
            // Showing the form creates its handle, so the label updates go through BeginInvoke and
            // need WaitFor's message pumping.
            plugin.CF_pluginShow();
            Feed(Fix);
            WaitFor(() => plugin.Controls["DataSpeed"].Text == "41");

            Assert.Equal("41", plugin.Controls["DataSpeed"].Text);
            Assert.Equal("48.117300", plugin.Controls["DataLatitude"].Text);
            Assert.Equal("E", plugin.Controls["DataDirection"].Text);
            Assert.Equal("FixAcquired", plugin.Controls["DataDataStatus"].Text);
        }

        [Fact]
        public void Setup_ShowsTheRowsAndSavesOrDropsTheEdits()
        {
            Start();
            var handlers = new CFSetupHandler[10];
            var texts = new string[10];
            var values = new string[10];
            plugin.ICFSetup.CF_setupReadSettings(1, true, handlers, texts, values);

            Assert.Equal(new[] { "Delay turn on (ms)", "500" }, new[] { texts[0], values[0] });
            Assert.Equal(new[] { "Log events", "False" }, new[] { texts[4], values[4] });
            Assert.Equal(new[] { "Enable delay turn on", "False" }, new[] { texts[5], values[5] });
            Assert.Null(handlers[1]);
            // Page 1 is the only advanced page that is filled.
            Assert.Equal(1, ((gpssetup)plugin.ICFSetup).numAdvancedSetupPages);

            // The delay row asks for the keyboard, and only an OK answer with a number is stored.
            object delay = 0;
            // The first call gets a request for the keyboard in place of the number it was given.
            handlers[0](ref delay);
            var request = (CFSetupHandlerParams)delay;
            Assert.Equal(CFSetupHandlerRequest.StartDialog, request.requesttype);
            Assert.Equal(CF_Dialogs.Keyboard, request.dialogtype);
            request.result.ok = true;
            request.result.value = "2000";
            // The second call carries the dialog's answer back to the same handler.
            handlers[0](ref delay);
            object cancelled = new CFSetupHandlerParams { result = { ok = false, value = "9" } };
            handlers[0](ref cancelled);
            object notANumber = new CFSetupHandlerParams { result = { ok = true, value = "5 s" } };
            handlers[0](ref notANumber);
            object logEvents = "True";
            handlers[4](ref logEvents);
            // Saving writes the delay and log-events edits to the plugin's config.xml.
            plugin.ICFSetup.CF_setupExitSettings(true);

            object enableDelay = "True";
            handlers[5](ref enableDelay);
            // Cancelling after the later edit leaves it out of the file.
            plugin.ICFSetup.CF_setupExitSettings(false);

            var saved = File.ReadAllText(Path.Combine(CFTools.AppDataPath, "Plugins", "GPSEngine", "config.xml"));
            Assert.Contains("<DELAYTURNON>2000</DELAYTURNON>", saved);
            Assert.Contains("<LOGEVENTS>True</LOGEVENTS>", saved);
            Assert.Contains("<ENABLEDELAYTURNON>False</ENABLEDELAYTURNON>", saved);
            // ConfigReader.Reload drops unsaved writes, so this shows the cancelled edit is gone
            // from memory too, not only left unsaved.
            Assert.Equal("False", plugin.pluginConfig.ReadField("/APPCONFIG/ENABLEDELAYTURNON"));
        }

        [Theory]
        [InlineData("True", true)]
        [InlineData("False", false)]
        public void EventLog_IsWrittenOnlyWithLogEvents(string logEvents, bool written)
        {
            Start(logEvents: logEvents);
            // Any data call is enough to produce a log line when LOGEVENTS is True.
            plugin.CF_pluginData("SPEED", "");

            var log = Path.Combine(CFTools.AppDataPath, "Plugins", "GPSEngine", "GPSEngine.log");
            Assert.Equal(written, File.Exists(log));
            if (written)
                Assert.Contains("CF_pluginData: SPEED", File.ReadAllText(log));
        }

        [Fact]
        public void Close_StopsThePort()
        {
            Start();

            // Closing the plugin is expected to stop the static handler as well.
            plugin.CF_pluginClose();

            Assert.False(GPSEngine.GPS.IsPortOpen);
        }
    }
}
