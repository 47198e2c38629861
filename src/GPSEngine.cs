/*
 * Reads a serial GPS through a GPSHandler and serves the latest readings as text to CentraFuse as
 * a navigation plugin. GPS_EventHandler turns each RMC, GGA and GSA event into strings kept in
 * fields. CF_navGetInfo and CF_pluginData return those strings on request, and ShowDataTimer
 * pushes them to the skin once a second while the plugin is visible. CF_pluginInit must run first:
 * it creates the handler and both timers before LoadSettings checks whether the system config's
 * NAVENGINE entry names this plugin, then opens the port either at once or when DelayTimer fires.
 * Route, map and POI calls only log and return empty values.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using centrafuse.Plugins;
using SharpGis.SharpGps;
using Microsoft.Win32;
using System.Timers;

namespace CFPlugins
{
    /// <summary>
    /// All readings are held as display-ready strings. GPS handler events write them, and host
    /// calls and the refresh timer read them, with no locking in this class.
    /// </summary>
    public class GPSEngine : CFNavPlugin
    {
        #region Private Constants

        private const string PluginName = "GPSEngine";
        private const string PluginPath = @"plugins\GPSEngine\";
        private const string PluginPathSkins = @"plugins\GPSEngine\Skins\";
        private const string PluginPathLanguages = @"plugins\GPSEngine\Languages\";
        private const string PluginPathIcons = @"plugins\GPSEngine\Icons\";
        private const string ConfigurationFile = "config.xml";
        private const string LogFile = "GPSEngine.log";

        #endregion

        #region Private Variables

        /// <summary>
        /// Set by LoadSettings from the host's GPS settings and used by OpenGPSPort. A port setting
        /// of 3 gives "COM3".
        /// </summary>
        private string GPSPortName;
        private int GPSBaudRate;
        /// <summary>
        /// True only when the system config's NAVENGINE text equals "GPSENGINE". While it is false,
        /// OpenGPSPort, CloseGPSPort and CF_pluginClose do nothing.
        /// </summary>
        private bool ActivePlugin;
        /// <summary>
        /// Latest readings. The constructor sets defaults, and GPS_EventHandler overwrites them as
        /// sentences arrive, each sentence type touching only its own fields.
        /// </summary>
        private string extaltitude;
        private string extlatitude;
        private string extlongitude;
        private string extdirection;
        private string extlockedsatellites;
        private string extspeed;
        private string exttime;
        private string ext3DMode;
        private string extDataStatus;
        /// <summary>
        /// Eight 45-degree compass sectors, each centred on its point, indexed by (course + 22.5) / 45
        /// modulo 8.
        /// </summary>
        private readonly string[] directions;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public GPSEngine()
        {
            // Position, speed, direction and status start with the same values GPS_EventHandler
            // writes when an RMC sentence reports no fix. Readers therefore see the no-fix state
            // until the first sentence arrives.
            extaltitude = "0";
            extlatitude = "0";
            extlongitude = "0";
            extdirection = "N";
            extlockedsatellites = "0";
            extspeed = "0";
            exttime = DateTime.MinValue.ToString();
            ext3DMode = "0";
            extDataStatus = "FixLost";

            // Order matters: index i is the sector centred on i × 45 degrees clockwise from north,
            // which the course calculation in GPS_EventHandler relies on.
            directions = new[] { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
        }

        /// <summary>
        /// Default configuration
        /// </summary>
        public override string CF_pluginDefaultConfig()
        {
            // Creates the deafult configuration
            return
@"<APPCONFIG>
    <SKIN>Clean</SKIN>
    <APPLANG>English</APPLANG>
    <LOGEVENTS>False</LOGEVENTS>
    <ENABLEDELAYTURNON>False</ENABLEDELAYTURNON>
    <DELAYTURNON>5000</DELAYTURNON>
</APPCONFIG>
";
        }//CF_pluginDefaultConfig

        /// <summary>
        /// Called by CentraFuse when a plugin instance is created
        /// </summary>
        public override void CF_pluginInit()
        {
            // Any exception here is only written to the error log. A missing system config.xml or
            // NAVENGINE node makes LoadSettings throw, and then the power event handler and the
            // setup dialog are never set up.
            try
            {
                // WriteLog swallows every exception, so these calls do no harm even if the logging
                // setting cannot be read.
                WriteLog("startup");
                WriteLog("CF_pluginInit");

                // GPS is static, so each init replaces the handler shared by the class. The fix
                // event feeds GPS_EventHandler.
                GPS = new GPSHandler(this);
                GPS.NewGPSFix += GPS_EventHandler;

                // Both timers must exist before LoadSettings, which sets DelayTimer's interval and
                // may start either timer, directly or through OpenGPSPort.
                DelayTimer = new System.Timers.Timer();
                DelayTimer.Elapsed += DelayTimer_Tick;

                ShowDataTimer = new System.Timers.Timer();
                ShowDataTimer.Elapsed += ShowDataTimer_Tick;
                // One second between refreshes. ShowDataTimer_Tick stops the timer and restarts it
                // only after a visible update, so it behaves as a one-shot timer re-armed on each
                // tick.
                ShowDataTimer.Interval = 1000;

                // Call our super classes CF3_initPlugin
                base.CF3_initPlugin(PluginName, true);

                CF_localskinsetup();

                // Needs GPS and DelayTimer from above, and reads pluginConfig for the delay
                // settings.
                LoadSettings();


                // Local to this class event handlers
                CF_events.powerModeChanged += new PowerModeChangedEventHandler(this.GPSEngine_CF_Event_powerModeChanged);

                // Setup dialog
                ICFSetup = new gpssetup(MainForm, pluginConfig, pluginLang, CF_getConfigFlag(CF_ConfigFlags.EnableMetric));
            }
            catch (Exception exp)
            {
                CFTools.writeError(exp.ToString());
            }
        }//CF_pluginInit

        /// <summary>
        /// Returns the cached string for altitude, direction, latitude, locked satellites,
        /// longitude and speed. Azimuth, every route, address and destination field, and any value
        /// not listed return an empty string.
        /// </summary>
        public override string CF_navGetInfo(CFNavInfo infoType)
        {
            WriteLog("CF_navGetInfo() ");
            var returnValue = "";

            switch (infoType)
            {
                case CFNavInfo.Altitude:
                    returnValue = extaltitude;
                    break;
                case CFNavInfo.Azimuth:
                    returnValue = "";
                    break;
                case CFNavInfo.Direction:
                    returnValue = extdirection;
                    break;
                case CFNavInfo.EstimatedTimeOfArrival:
                    returnValue = "";
                    break;
                case CFNavInfo.EstimatedTimeRemaining:
                    returnValue = "";
                    break;
                case CFNavInfo.HouseNumber:
                    returnValue = "";
                    break;
                case CFNavInfo.Latitude:
                    returnValue = extlatitude;
                    break;
                case CFNavInfo.LockedSatellites:
                    returnValue = extlockedsatellites;
                    break;
                case CFNavInfo.Longitude:
                    returnValue = extlongitude;
                    break;
                case CFNavInfo.RemainingDistance:
                    returnValue = "";
                    break;
                case CFNavInfo.Speed:
                    returnValue = extspeed;
                    break;
                case CFNavInfo.Street:
                    returnValue = "";
                    break;
                case CFNavInfo.City:
                    returnValue = "";
                    break;
                case CFNavInfo.Zip:
                    returnValue = "";
                    break;
                case CFNavInfo.DestCity:
                    returnValue = "";
                    break;
                case CFNavInfo.DestHouseNumber:
                    returnValue = "";
                    break;
                case CFNavInfo.DestLatitude:
                    returnValue = "";
                    break;
                case CFNavInfo.DestLongitude:
                    returnValue = "";
                    break;
                case CFNavInfo.DestStreet:
                    returnValue = "";
                    break;
                case CFNavInfo.DestZip:
                    returnValue = "";
                    break;
                case CFNavInfo.NextTurn:
                    returnValue = "";
                    break;
                case CFNavInfo.InRoute:
                    returnValue = "";
                    break;
            }

            return returnValue;
        }//CF_navGetInfo

        /// <summary>
        /// Returns an empty location. Position is available only as text, through CF_navGetInfo.
        /// </summary>
        public override CFNavLocation CF_navGetDestination()
        {
            WriteLog("CF_navGetDestination()");
            return new CFNavLocation();
        }//CF_navGetDestination

        public override CFNavLocation CF_navGetLocation()
        {
            WriteLog("CF_navGetLocation()");
            return new CFNavLocation();
        }//CF_navGetLocation

        /// <summary>
        /// Reports the inherited Visible state of the plugin form.
        /// </summary>
        public override bool CF_navIsVisible()
        {
            WriteLog("CF_navIsVisible()");
            return Visible;
        }//CF_navIsVisible

        /// <summary>
        /// This and the route, menu, zoom and destination calls below only log. None of them
        /// changes any state.
        /// </summary>
        public override void CF_navCancelRoute()
        {
            WriteLog("CF_navCancelRoute()");
        }//CF_navCancelRoute

        public override void CF_navShowMenu()
        {
            WriteLog("CF_navShowMenu()");
        }//CF_navShowMenu

        /// <summary>
        /// POI queries return empty arrays rather than null, and every category reports as hidden.
        /// </summary>
        public override CFPOICategory[] CF_navGetPOICategories()
        {
            return new CFPOICategory[0];
        }//CF_navGetPOICategories

        public override CFNavLocation[] CF_navGetPOILocations(int poinumber, int subpoinumber)
        {
            return new CFNavLocation[0];
        }//CF_navGetPOILocations

        public override CFPOICategory[] CF_navGetPOISubCategories(int poinumber)
        {
            return new CFPOICategory[0];
        }//CF_navGetPOISubCategories

        public override bool CF_navIsPOICategoryVisible(int poinumber)
        {
            return false;
        }//CF_navIsPOICategoryVisible

        public override void CF_navShowPOICategory(int poinumber, bool visible)
        {
            WriteLog("CF_navShowPOICategory()");
        }//CF_navShowPOICategory

        public override void CF_navShowViewMenu()
        {
            WriteLog("CF_navShowViewMenu()");
        }//CF_navShowViewMenu

        public override void CF_navZoomIn()
        {
            WriteLog("CF_navZoomIn()");
        }//CF_navZoomIn

        public override void CF_navZoomOut()
        {
            WriteLog("CF_navZoomOut()");
        }//CF_navZoomOut

        public override CFNavLocation[] CF_navGetHistory(int maxlocations)
        {
            WriteLog("CF_navGetHistory()");
            return new CFNavLocation[0];
        }// CF_navGetHistory

        /// <summary>
        /// Returns a new empty bundle, not the cached readings.
        /// </summary>
        public override CFNavInfoBundle CF_navGetInfoBundle()
        {
            WriteLog("CF_navGetInfoBundle()");
            return new CFNavInfoBundle();
        }//CF_navGetInfoBundle

        public override void CF_navSetDestination(CFNavLocation navLocation)
        {
            WriteLog("CF_navSetDestination()");
        }//CF_navSetDestination

        public override void CF_navSetDestination(CFNavLocation navLocation, bool openNav, bool fullScreen)
        {
            WriteLog("CF_navSetDestination()");
        }// CF_navSetDestination

        /// <summary>
        /// Repeated each time a skin is changed
        /// </summary>
        public override void CF_localskinsetup()
        {
            // Runs from CF_pluginInit and again on each skin change, reloading this plugin's skin
            // section.
            WriteLog("CF_localskinsetup");
            // Initialize skin file
            base.CF3_initSection(PluginName);
        }//CF_localskinsetup

        /// <summary>
        /// Closes the GPS Port
        /// </summary>
        public override void CF_pluginClose()
        {
            // When this plugin is not the active engine, close does nothing, including the base
            // close.
            if (ActivePlugin)
            {
                WriteLog("CF_pluginClose");
                // Stops the refresh timer and the GPS before the base close runs.
                CloseGPSPort();
                base.CF_pluginClose();
            }
        }//CF_pluginClose

        /// <summary>
        /// This is called when a plugin instance's form is to be shown
        /// One use of this event would be to update the plugins controls
        /// based on the changes made in the setup dialog which is is called
        /// by CF_pluginConfigure()
        /// </summary>
        public override void CF_pluginShow()
        {
            WriteLog("CF_pluginShow");
            base.CF_pluginShow();
            // Starts the refresh loop. Its first tick comes one second later, and it keeps
            // re-arming only while Visible is true.
            ShowDataTimer.Start();
        }//CF_pluginShow

        /// <summary>
        /// This is called when CentraFuse is paused (not minimized).
        /// If a plugin instance requires some special handling.
        /// some special handling can be placed here
        /// </summary>
        public override void CF_pluginPause()
        {
            WriteLog("CF_pluginPause");
        }//CF_pluginPause

        /// <summary>
        /// This is called when CentraFuse is resumed (not restored from
        /// minimize) If a plugin instance requires some special handling
        /// some special handling can be placed here
        /// </summary>
        public override void CF_pluginResume()
        {
            WriteLog("CF_pluginResume");
        }//CF_pluginResume

        /// <summary>
        /// This is called when a plugin instance requests information
        /// from another plugin instance.
        /// </summary>
        public override void CF_pluginCommand(String command, String param1, String param2)
        {
            // Commands are only logged. No command changes any state.
            WriteLog("CF_pluginCommand: " + command + " " + param1 + ", " + param2);
        }//CF_pluginCommand

        /// <summary>
        /// Return the plugins current data by command - data is implemented within the plugin
        /// </summary>
        public override string CF_pluginData(string command, string param)
        {
            WriteLog("CF_pluginData: " + command + " " + param);
            var result = "";

            // Matching is case-insensitive through ToUpper, so "latitude" gives the same result as
            // "LATITUDE".
            switch (command.ToUpper())
            {
                // Names shared with CFNavInfo go through CF_navGetInfo, so they return the same
                // text and the same empty values as that method.
                case "ALTITUDE":
                    result = CF_navGetInfo(CFNavInfo.Altitude);
                    break;
                case "AZIMUTH":
                    result = CF_navGetInfo(CFNavInfo.Azimuth);
                    break;
                case "DIRECTION":
                    result = CF_navGetInfo(CFNavInfo.Direction);
                    break;
                case "ETA":
                    result = CF_navGetInfo(CFNavInfo.EstimatedTimeOfArrival);
                    break;
                case "ETR":
                    result = CF_navGetInfo(CFNavInfo.EstimatedTimeRemaining);
                    break;
                case "HOUSENUMBER":
                    result = CF_navGetInfo(CFNavInfo.HouseNumber);
                    break;
                case "LATITUDE":
                    result = CF_navGetInfo(CFNavInfo.Latitude);
                    break;
                case "LOCKEDSATELLITES":
                    result = CF_navGetInfo(CFNavInfo.LockedSatellites);
                    break;
                case "LONGITUDE":
                    result = CF_navGetInfo(CFNavInfo.Longitude);
                    break;
                case "REMAININGDISTANCE":
                    result = CF_navGetInfo(CFNavInfo.RemainingDistance);
                    break;
                case "SPEED":
                    result = CF_navGetInfo(CFNavInfo.Speed);
                    break;
                case "STREET":
                    result = CF_navGetInfo(CFNavInfo.Street);
                    break;
                case "CITY":
                    result = CF_navGetInfo(CFNavInfo.City);
                    break;
                case "ZIP":
                    result = CF_navGetInfo(CFNavInfo.Zip);
                    break;
                case "DESTCITY":
                    result = CF_navGetInfo(CFNavInfo.DestCity);
                    break;
                case "DESTHOUSENUMBER":
                    result = CF_navGetInfo(CFNavInfo.DestHouseNumber);
                    break;
                case "DESTLATITUDE":
                    result = CF_navGetInfo(CFNavInfo.DestLatitude);
                    break;
                case "DESTLONGITUDE":
                    result = CF_navGetInfo(CFNavInfo.DestLongitude);
                    break;
                case "DESTSTREET":
                    result = CF_navGetInfo(CFNavInfo.DestStreet);
                    break;
                case "DESTZIP":
                    result = CF_navGetInfo(CFNavInfo.DestZip);
                    break;
                case "NEXTTURN":
                    result = CF_navGetInfo(CFNavInfo.NextTurn);
                    break;
                case "INROUTE":
                    result = CF_navGetInfo(CFNavInfo.InRoute);
                    break;
                // These three values have no CFNavInfo member and are read straight from the
                // fields.
                case "3DMODE":
                   result = ext3DMode;
                    break;
                case "GPSTIME":
                    result = exttime;
                    break;
                case "DATASTATUS":
                    result = extDataStatus;
                    break;
                // An unknown command gives an empty string, not an error.
                default:
                    result = "";
                    break;
            }
         
            return result;
        }//CF_pluginData

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the selected engine from the host's system config, closes any open port and, when
        /// active, reopens the port at once or after the configured delay. It throws if the file or
        /// the NAVENGINE node is missing, or if DELAYTURNON, ENABLEDELAYTURNON or the baud rate do
        /// not parse.
        /// </summary>
        private void LoadSettings()
        {
            var sPath = CFTools.AppDataPath + @"\System\config.xml";

            var oXmlDoc = new XmlDocument();
            oXmlDoc.Load(sPath);

            // Case-sensitive comparison against the text "GPSENGINE".
            if (oXmlDoc.SelectSingleNode("/APPCONFIG/NAVENGINE").InnerText == PluginName.ToUpper())
            {
                ActivePlugin = true;
                WriteLog("ActivePlugin: " + ActivePlugin);
            }
            else
            {
                ActivePlugin = false;
            }

            // CloseGPSPort acts only when ActivePlugin, set just above, is true.
            CloseGPSPort();

            if (ActivePlugin)
            {
                // Milliseconds, so the default 5000 waits five seconds. A value of zero or less
                // makes the System.Timers.Timer Interval setter throw.
                DelayTimer.Interval = int.Parse(pluginConfig.ReadField("/APPCONFIG/DELAYTURNON"));
                WriteLog("DelayTimer: " + DelayTimer.Interval);

                // "-1" means no GPS port is configured, and then nothing is opened.
                if (CF_getConfigSetting(CF_ConfigSettings.GPSComPort) != "-1")
                {
                    GPS.TimeOut = 5;
                    GPSPortName = "COM" + CF_getConfigSetting(CF_ConfigSettings.GPSComPort);
                    WriteLog("GPSComPort: " + GPSPortName);

                    GPSBaudRate = Convert.ToInt32(CF_getConfigSetting(CF_ConfigSettings.GPSBaudRate));
                    WriteLog("GPSBaudRate: " + CF_getConfigSetting(CF_ConfigSettings.GPSBaudRate));

                    // With the delay enabled, DelayTimer_Tick opens the port later. Otherwise the
                    // port opens now.
                    if(bool.Parse(pluginConfig.ReadField("/APPCONFIG/ENABLEDELAYTURNON")))
                    {
                        DelayTimer.Start();
                    }
                    else
                    {
                        OpenGPSPort();
                    }

                }
                else
                {
                    WriteLog("GPSComPort: None");
                }
            }
        }

        /// <summary>
        /// Writes a debug output to Log File
        /// </summary>
        /// <param name="msg">The message to log</param>
        private void WriteLog(string msg)
        {
            // Rereads LOGEVENTS on every call, so a change made in setup applies from the next
            // message. Any error, such as a missing field or text bool.Parse rejects, silently
            // drops the message.
            try
            {
                if (bool.Parse(pluginConfig.ReadField("/APPCONFIG/LOGEVENTS")))
                {
                    CFTools.writeModuleLog(msg, LogFilePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the GPS Port
        /// </summary>
        private void OpenGPSPort()
        {
            try
            {
                if (ActivePlugin)
                {
                    WriteLog("OpenSerialPort() - Start");

                    // An already open port is stopped and started again, so a second call reopens
                    // with the current name and baud rate.
                    if (GPS.IsPortOpen)
                    {
                        GPS.Stop();
                    }

                    try
                    {
                        // ShowDataTimer starts only if GPS.Start did not throw. A failed open is
                        // only logged, and the timer stays stopped.
                        GPS.Start(GPSPortName, GPSBaudRate);
                        ShowDataTimer.Start();
                    }
                    catch (Exception ex)
                    {
                        WriteLog("OpenSerialPort() - An error occured when trying to open port: " + ex.Message);
                    }

                    WriteLog("OpenSerialPort() - Open");
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.ToString());
            }

        }

        /// <summary>
        /// Closes the GPS port
        /// </summary>
        private void CloseGPSPort()
        {
            try
            {
                if (ActivePlugin)
                {
                    WriteLog("CloseSerialPort() - Start");

                    // The refresh timer is stopped only when the port was open. If the port is
                    // already closed, the timer is left as it is.
                    if (GPS.IsPortOpen)
                    {
                        ShowDataTimer.Stop();
                        GPS.Stop();
                    }

                    WriteLog("CloseSerialPort() - Closed");
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.ToString());
            }

        }




        #endregion

        #region GPS Event Handler

        /// <summary>
        /// Runs for each parsed sentence and updates only the fields that sentence carries: RMC
        /// gives fix status, position, time, speed and course; GGA gives satellites and altitude;
        /// GSA gives the fix mode. An exception is written to the error log, and fields not yet
        /// reached keep their old values.
        /// </summary>
        private void GPS_EventHandler(object sender, GPSHandler.GPSEventArgs e)
        {
            try
            {
                switch (e.TypeOfEvent)
                {
                    case GPSEventType.GPRMC:

                        if (GPS.HasGPSFix)
                        {
                            extDataStatus = "FixAcquired";
                            // Six decimals, and "#" drops a zero integer part, so 0.5 becomes
                            // ".500000" and -0.5 becomes "-.500000".
                            extlatitude = GPS.GPRMC.Position.Latitude.ToString("#.000000");
                            extlongitude = GPS.GPRMC.Position.Longitude.ToString("#.000000");

                            exttime = GPS.GPRMC.TimeOfFix.ToString();

                            if (CF_getConfigFlag(CF_ConfigFlags.EnableMetric))
                            {
                                // RMC speed is in knots, and 1 knot = 1.852 km/h, so 10 knots
                                // gives 18.52, shown as "19" by N0. The other branch shows mph, at
                                // 1.150779 mph to the knot.
                                double speedInKilometersPerHour = GPS.GPRMC.Speed * 1.852;
                                extspeed = speedInKilometersPerHour.ToString("N0");
                            }
                            else
                            {
                                double speedInMilesPerHour = GPS.GPRMC.Speed * 1.150779;
                                extspeed = speedInMilesPerHour.ToString("N0");
                            }

                            // Each sector is centred on its compass point, and 360° wraps to north.
                            // 22° maps to 0 "N", 23° to 1 "NE", 90° to 2 "E" and 359° to 0 "N". An
                            // index outside 0..7, as from a course of -90°, keeps the previous
                            // direction.
                            var direction = (int)((GPS.GPRMC.Course + 22.5) / 45) % directions.Length;
                            if (direction >= 0 && direction < directions.Length)
                                extdirection = directions[direction];
                        }
                        else
                        {
                            // Without a fix, position, speed, direction and status fall back to
                            // the startup defaults, but the time is still taken from the sentence.
                            extlatitude = "0";
                            extlongitude = "0";
                            exttime = GPS.GPRMC.TimeOfFix.ToString();
                            extspeed = "0";
                            extdirection = "N";
                            extDataStatus = "FixLost";
                        }
                        break;

                    case GPSEventType.GPGGA:
                        // Satellite count and altitude are stored whether or not there is a fix.
                        extlockedsatellites = GPS.GPGGA.NoOfSats.ToString();

                        if (CF_getConfigFlag(CF_ConfigFlags.EnableMetric))
                        {
                            // Altitude is used as metres. N0 rounds and adds the current culture's
                            // group separator, so 1234.6 shows as "1,235" under en-US.
                            extaltitude = GPS.GPGGA.Altitude.ToString("N0");
                        }
                        else
                        {
                            // Metres to feet: 100 m gives 328.08, shown as "328".
                            double feetaltitude = GPS.GPGGA.Altitude * 3.2808399;
                            extaltitude = feetaltitude.ToString("N0");
                        }
                        break;

                    case GPSEventType.GPGSA:
                        // Stored as its ToString text. It is returned for "3DMODE" and shown in
                        // Data3DMode.
                        ext3DMode = GPS.GPGSA.FixMode.ToString();
                        break;
                }
            }
            catch (Exception exp)
            {
                CFTools.writeError(exp.ToString());
            }
        }

        #endregion

        /// <summary>
        /// DelayTimer delays opening the port, and ShowDataTimer refreshes the skin labels.
        /// CF_pluginInit creates both.
        /// </summary>
        protected System.Timers.Timer DelayTimer;
        protected System.Timers.Timer ShowDataTimer;
        /// <summary>
        /// Static, so one handler is shared by every instance and reachable from other classes.
        /// Each CF_pluginInit replaces it.
        /// </summary>
        public static GPSHandler GPS;

        /// <summary>
        /// Stops itself first because a System.Timers.Timer fires repeatedly by default. Without
        /// the stop, the port would be reopened every interval.
        /// </summary>
        protected void DelayTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                DelayTimer.Stop();
                OpenGPSPort();
            }
            catch (Exception exp)
            {
                CFTools.writeError(exp.ToString());
            }
        }

        /// <summary>
        /// Stops on entry and restarts only after a visible update. Once the plugin is hidden, the
        /// loop ends until CF_pluginShow or OpenGPSPort starts it again.
        /// </summary>
        protected void ShowDataTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                ShowDataTimer.Stop();

                if (Visible)
                {
                    // These keys must match the skin's control names. Speed and altitude already
                    // carry the unit conversion chosen in GPS_EventHandler.
                    CF_updateText("DataLockedSatellites", extlockedsatellites);
                    CF_updateText("DataSpeed", extspeed);
                    CF_updateText("DataDirection", extdirection);
                    CF_updateText("DataLatitude", extlatitude);
                    CF_updateText("DataLongitude", extlongitude);
                    CF_updateText("DataAltitude", extaltitude);
                    CF_updateText("Data3DMode", ext3DMode);
                    CF_updateText("DataGPSTime", exttime);
                    CF_updateText("DataDataStatus", extDataStatus);

                    ShowDataTimer.Start();
                }
            }
            catch (Exception exp)
            {
                CFTools.writeError(exp.ToString());
            }
        }


        #region CF Events

        private void GPSEngine_CF_Event_powerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
        }

        #endregion

        #region Public Static Vairables

        /// <summary>
        /// Pubic Var to be avaliable to all classes
        /// </summary>
        public static string LogFilePath = CFTools.AppDataPath + @"\Plugins\GPSEngine\GPSEngine.log";

        #endregion
        public override event CFNavVoiceEventHandler CF_navVoiceEvent;
    }
}
