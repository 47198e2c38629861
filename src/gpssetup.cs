/*
 * Provides the setup pages for this plugin's own options: the delay before opening the GPS port,
 * whether that delay is used, and whether events are logged. CF_setupReadSettings fills the host's
 * button arrays for one advanced page, each filled button getting a handler that receives the
 * button's value. The handlers write straight into the ConfigReader shared with GPSEngine.
 * CF_setupExitSettings then either saves or reloads that reader. The basic page holds only empty
 * buttons.
 */
using System;
using centrafuse.Plugins;

namespace CFPlugins
{
    public class gpssetup : ICFInterfaceSetup
    {
        #region Variables

        private ConfigReader configReader;
        private LanguageReader langReader;
        private bool ismetric = true;
        #endregion

        #region Initialisation

        /// <summary>
        /// GPSEngine passes its own pluginConfig as config, so edits made here are seen by its
        /// WriteLog and LoadSettings.
        /// </summary>
        public gpssetup(ICFMain mForm, ConfigReader config, LanguageReader lang, bool metric)
        {
            mainForm = mForm;
            ismetric = metric;
            configReader = config;
            langReader = lang;
        }

        #endregion

        #region CF Setup Implementation

        void ICFInterfaceSetup.CF_setupReadSettings(int page, bool advanced, CFSetupHandler[] ButtonHandler, string[] ButtonText, string[] ButtonValue)
        {
            try
            {
                // Slots are filled in line order from CFSetupButton.One, each line writing one
                // slot and advancing index. The delay is the first slot, logging the fifth and
                // delay enable the sixth.
                int index = (int)CFSetupButton.One;

                if (advanced)
                {
                    switch (page)
                    {
                        // Only page 1 is handled, matching numAdvancedSetupPages. Any other page
                        // number leaves the arrays untouched.
                        case (1):
                            ButtonHandler[index] = new CFSetupHandler(SetDelayTurnOn); ButtonText[index] = langReader.ReadField("APPLANG/SETUP/DELAYTURNON"); ButtonValue[index++] = configReader.ReadField("/APPCONFIG/DELAYTURNON");
                            // A null handler with empty text and value leaves the slot blank.
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = new CFSetupHandler(SetLogEvents); ButtonText[index] = langReader.ReadField("/APPLANG/SETUP/LOGEVENTS"); ButtonValue[index++] = configReader.ReadField("/APPCONFIG/LOGEVENTS");
                            ButtonHandler[index] = new CFSetupHandler(EnableDelayTurnOn); ButtonText[index] = langReader.ReadField("/APPLANG/SETUP/ENABLEDELAYTURNON"); ButtonValue[index++] = configReader.ReadField("/APPCONFIG/ENABLEDELAYTURNON");
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            break;
                    }
                }
                else
                {
                    switch (page)
                    {
                        case (1):
                            // The basic page is eight blank slots.
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            ButtonHandler[index] = null; ButtonText[index] = ""; ButtonValue[index++] = "";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        void ICFInterfaceSetup.CF_setupExitSettings(bool saveSettings)
        {
            // Exactly one of Save or Reload runs, depending on saveSettings.
            if (saveSettings)
            {
                configReader.Save();
                return;
            }

            configReader.Reload();
        }//ExitSettings

        void ICFInterfaceSetup.CF_setupReloadSharedSettings()
        {
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Handles two kinds of value. A value that is not CFSetupHandlerParams is taken as the
        /// button number and replaced with a request to start the keyboard dialog. The
        /// CFSetupHandlerParams branch handles what comes back from that dialog.
        /// </summary>
        private void SetDelayTurnOn(ref object value)
        {
            try
            {
                // Second call: store the typed text only if the user confirmed it and it is a
                // positive number, and show it on the button. The result is marked as ignored
                // because it has already been written here.
                if (value.GetType().Equals(typeof(CFSetupHandlerParams)))
                {
                    int delay;
                    // For example, "3000" is stored, while "0", "-5", "abc" or a cancelled dialog
                    // leave the old value in place.
                    if (((CFSetupHandlerParams)value).result.ok && int.TryParse(((CFSetupHandlerParams)value).result.value, out delay) && delay > 0)
                    {
                        // LoadSettings reads it with int.Parse as the delay in milliseconds, and
                        // other text would make that load fail.
                        configReader.WriteField("/APPCONFIG/DELAYTURNON", ((CFSetupHandlerParams)value).result.value);
                        ((CFSetupHandlerParams)value).result.text = ((CFSetupHandlerParams)value).result.value;
                    }

                    ((CFSetupHandlerParams)value).requesttype = CFSetupHandlerRequest.IgnoreResult;
                }
                else
                {
                    CFSetupHandlerParams param = new CFSetupHandlerParams();
                    param.requesttype = CFSetupHandlerRequest.StartDialog;
                    param.dialogtype = CF_Dialogs.Keyboard;
                    // Throws if value is not a boxed int, and the catch below only logs it.
                    param.button = (int)value;
                    param.writebutton = true;
                    param.writebuttonwithvalue = true;

                    value = param;
                }
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        private void SetLogEvents(ref object value)
        {
            try
            {
                // Stores value's text as it is. WriteLog uses bool.Parse on it, so any text
                // bool.Parse rejects turns logging off.
                configReader.WriteField("/APPCONFIG/LOGEVENTS", value.ToString());
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }

        private void EnableDelayTurnOn(ref object value)
        {
            try
            {
                // LoadSettings uses bool.Parse on this field, so text that bool.Parse rejects
                // makes that load throw.
                configReader.WriteField("/APPCONFIG/ENABLEDELAYTURNON", value.ToString());
            }
            catch (Exception ex)
            {
                CFTools.writeError(ex.Message, ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// One page each, matching the page 1 cases in CF_setupReadSettings.
        /// </summary>
        public int numAdvancedSetupPages { get { return 1; } }
        public int numBasicSetupPages { get { return 1; } }

        #region Fields

        public static bool checksettings;
        private ICFMain mainForm;
        #endregion
    }
}
