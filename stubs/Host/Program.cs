// Stand-in for the host program that loads the plugin; the host itself is not rebuilt. It creates
// GPSEngine, starts and shows it, runs its window, and answers typed host calls from standard
// input, one to a line: data CMD [PARAM], nav KIND, setup [basic], set N [VALUE], save, cancel
// and quit.
using System;
using System.Threading;
using System.Windows.Forms;
using centrafuse.Plugins;
using CFPlugins;

namespace Host
{
    internal static class Program
    {
        // The ten rows that the advanced setup page fills.
        private static readonly CFSetupHandler[] Handlers = new CFSetupHandler[10];
        private static readonly string[] Texts = new string[10];
        private static readonly string[] Values = new string[10];

        [STAThread]
        private static void Main()
        {
            var plugin = new GPSEngine();
            plugin.CF_pluginInit();
            plugin.CF_pluginShow();
            new Thread(() => ReadCalls(plugin)) { IsBackground = true }.Start();
            Application.Run(plugin);
        }

        private static void ReadCalls(GPSEngine plugin)
        {
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                var value = words.Length > 2 ? words[2] : null;
                try
                {
                    switch (words.Length > 0 ? words[0] : "")
                    {
                        case "data":
                            Console.WriteLine(plugin.CF_pluginData(words[1], value ?? ""));
                            break;
                        case "nav":
                            Console.WriteLine(plugin.CF_navGetInfo((CFNavInfo)Enum.Parse(typeof(CFNavInfo), words[1], true)));
                            break;
                        case "setup":
                            plugin.ICFSetup.CF_setupReadSettings(1, words.Length < 2 || words[1] != "basic", Handlers, Texts, Values);
                            for (var i = 0; i < Handlers.Length; i++)
                                if (Handlers[i] != null || !string.IsNullOrEmpty(Texts[i]))
                                    PrintRow(i);
                            break;
                        case "set":
                            Press(plugin, int.Parse(words[1]), value);
                            break;
                        case "save":
                        case "cancel":
                            plugin.ICFSetup.CF_setupExitSettings(words[0] == "save");
                            Console.WriteLine(words[0] == "save" ? "saved" : "cancelled");
                            break;
                        default:
                            Console.WriteLine("unknown call: " + line);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            plugin.Invoke(new MethodInvoker(() =>
            {
                plugin.CF_pluginClose();
                Application.Exit();
            }));
        }

        /// <summary>
        /// Presses button n of advanced page 1. A True/False row gets the flipped value; any other
        /// row gets the button number, and its keyboard request is answered with value.
        /// </summary>
        private static void Press(GPSEngine plugin, int n, string value)
        {
            plugin.ICFSetup.CF_setupReadSettings(1, true, Handlers, Texts, Values);
            bool flag;
            object argument = bool.TryParse(Values[n], out flag) ? (object)(!flag).ToString() : n;
            Handlers[n](ref argument);
            var request = argument as CFSetupHandlerParams;
            if (request != null && request.requesttype == CFSetupHandlerRequest.StartDialog)
            {
                request.result.ok = value != null;
                request.result.value = value;
                Handlers[n](ref argument);
            }
            plugin.ICFSetup.CF_setupReadSettings(1, true, Handlers, Texts, Values);
            PrintRow(n);
        }

        private static void PrintRow(int i)
        {
            Console.WriteLine(i + ": " + Texts[i] + " = " + Values[i]);
        }
    }
}
