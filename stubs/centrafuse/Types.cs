// Stand-in for the host's plugin API: the enums, delegates, plain classes and interfaces that the
// plugin uses, with only the values and members that it uses. The host program is not rebuilt.
using System;

namespace centrafuse.Plugins
{
    public enum CFNavInfo
    {
        Altitude, Azimuth, Direction, EstimatedTimeOfArrival, EstimatedTimeRemaining, HouseNumber,
        Latitude, LockedSatellites, Longitude, RemainingDistance, Speed, Street, City, Zip,
        DestCity, DestHouseNumber, DestLatitude, DestLongitude, DestStreet, DestZip, NextTurn, InRoute
    }

    public enum CF_ConfigFlags { EnableMetric }

    public enum CF_ConfigSettings { GPSComPort, GPSBaudRate }

    public enum CFSetupButton { One }

    public enum CFSetupHandlerRequest { StartDialog, IgnoreResult }

    public enum CF_Dialogs { Keyboard }

    public class CFNavLocation { }

    public class CFPOICategory { }

    public class CFNavInfoBundle { }

    public delegate void CFNavVoiceEventHandler(object sender, EventArgs e);

    public delegate void CFSetupHandler(ref object value);

    /// <summary>
    /// What a setup handler asks of the host, and the dialog's answer when the host calls it again.
    /// </summary>
    public class CFSetupHandlerParams
    {
        public CFSetupHandlerRequest requesttype;
        public CF_Dialogs dialogtype;
        public int button;
        public bool writebutton;
        public bool writebuttonwithvalue;
        public CFSetupHandlerResult result = new CFSetupHandlerResult();
    }

    public class CFSetupHandlerResult
    {
        public bool ok;
        public string value;
        public string text;
    }

    public interface ICFMain { }

    public interface ICFInterfaceSetup
    {
        void CF_setupReadSettings(int page, bool advanced, CFSetupHandler[] ButtonHandler, string[] ButtonText, string[] ButtonValue);
        void CF_setupExitSettings(bool saveSettings);
        void CF_setupReloadSharedSettings();
    }
}
