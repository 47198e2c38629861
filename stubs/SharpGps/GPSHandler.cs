// Small working replacement for the SharpGps NMEA library, written from the plugin's calls. The GPS
// receiver is a device: the port named COM<n> is opened as the file of that name in the current
// folder, and the NMEA lines appended to it stand in for what the receiver sends.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SharpGis.SharpGps
{
    public enum GPSEventType { GPRMC, GPGGA, GPGSA }

    public class Coordinate
    {
        /// <summary>Decimal degrees; south is negative.</summary>
        public double Latitude;
        /// <summary>Decimal degrees; west is negative.</summary>
        public double Longitude;
    }

    public class GPRMC
    {
        public Coordinate Position;
        /// <summary>UTC, from the time and date fields.</summary>
        public DateTime TimeOfFix;
        /// <summary>Knots.</summary>
        public double Speed;
        /// <summary>Degrees.</summary>
        public double Course;
    }

    public class GPGGA
    {
        public int NoOfSats;
        /// <summary>Metres.</summary>
        public double Altitude;
    }

    public class GPGSA
    {
        /// <summary>1 no fix, 2 2D, 3 3D.</summary>
        public int FixMode;
    }

    public class GPSHandler
    {
        public class GPSEventArgs : EventArgs
        {
            public GPSEventType TypeOfEvent;
        }

        public delegate void NewGPSFixHandler(object sender, GPSEventArgs e);

        /// <summary>Raised on the reading thread after each decoded sentence.</summary>
        public event NewGPSFixHandler NewGPSFix;

        // The last decoded sentence of each kind.
        public GPRMC GPRMC;
        public GPGGA GPGGA;
        public GPGSA GPGSA;
        /// <summary>True when the last RMC sentence had status A.</summary>
        public bool HasGPSFix;
        /// <summary>Seconds; kept as set.</summary>
        public int TimeOut;

        private StreamReader port;
        private Thread reader;
        private volatile bool reading;

        public GPSHandler(Control parent)
        {
        }

        public bool IsPortOpen
        {
            get { return reading; }
        }

        /// <summary>
        /// Opens the port and reads it on a background thread. Throws when it cannot be opened.
        /// The baud rate has no meaning for a file.
        /// </summary>
        public void Start(string portName, int baudRate)
        {
            port = new StreamReader(new FileStream(portName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.ASCII);
            reading = true;
            reader = new Thread(ReadLines) { IsBackground = true };
            reader.Start();
        }

        public void Stop()
        {
            if (!reading)
                return;
            reading = false;
            reader.Join();
            port.Close();
        }

        /// <summary>
        /// Decodes each whole line. At the end of the file it waits for more.
        /// </summary>
        private void ReadLines()
        {
            var line = new StringBuilder();
            while (reading)
            {
                var c = port.Read();
                if (c < 0)
                {
                    Thread.Sleep(50);
                    continue;
                }
                if (c != '\n')
                {
                    line.Append((char)c);
                    continue;
                }

                GPSEventType? type = null;
                try
                {
                    type = Decode(line.ToString().Trim());
                }
                catch (FormatException)
                {
                }
                catch (IndexOutOfRangeException)
                {
                }
                line.Length = 0;

                if (type != null && NewGPSFix != null)
                    NewGPSFix(this, new GPSEventArgs { TypeOfEvent = type.Value });
            }
        }

        /// <summary>
        /// Decodes one sentence, or returns null for a kind that is not read. The checksum is not
        /// checked.
        /// </summary>
        private GPSEventType? Decode(string sentence)
        {
            var f = sentence.Split('*')[0].Split(',');
            switch (f[0])
            {
                case "$GPRMC":
                    GPRMC = new GPRMC
                    {
                        TimeOfFix = DateTime.ParseExact(f[9] + f[1].Split('.')[0], "ddMMyyHHmmss", CultureInfo.InvariantCulture,
                            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
                        Position = new Coordinate { Latitude = Degrees(f[3], f[4] == "S"), Longitude = Degrees(f[5], f[6] == "W") },
                        Speed = Number(f[7]),
                        Course = Number(f[8])
                    };
                    HasGPSFix = f[2] == "A";
                    return GPSEventType.GPRMC;
                case "$GPGGA":
                    GPGGA = new GPGGA { NoOfSats = (int)Number(f[7]), Altitude = Number(f[9]) };
                    return GPSEventType.GPGGA;
                case "$GPGSA":
                    GPGSA = new GPGSA { FixMode = (int)Number(f[2]) };
                    return GPSEventType.GPGSA;
                default:
                    return null;
            }
        }

        /// <summary>
        /// NMEA writes an angle as degrees and minutes, ddmm.mmmm or dddmm.mmmm.
        /// </summary>
        private static double Degrees(string field, bool negative)
        {
            var value = Number(field);
            var degrees = Math.Floor(value / 100);
            var result = degrees + (value - degrees * 100) / 60;
            return negative ? -result : result;
        }

        private static double Number(string field)
        {
            return field == "" ? 0 : double.Parse(field, CultureInfo.InvariantCulture);
        }
    }
}
