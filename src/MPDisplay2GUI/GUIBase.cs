/*
 * Hosts a borderless, topmost form that shows MPDisplay2 skin windows and dialogs on a chosen
 * display, driven by MediaPortal's state. The constructor hooks MediaPortal action, player,
 * property and TV events, then reads MPDisplay2.xml to pick the screen and size, loads skin
 * windows and dialogs as hidden child controls, scales them and sets the background. When the form
 * is shown it closes the splash screen, opens window 0 and starts a 250 ms timer whose ticks are
 * marshalled to the UI thread. Each tick follows MediaPortal's active window and dialog, counts
 * down a shared tick-based timeout before switching player windows, and sets screen brightness
 * from video state and hour.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Plugins.MPDisplay2;
using MediaPortal.Util;
using MPDisplay2.Controls;


namespace MPDisplay2.MPDisplay2GUI
{
	public class GUIBase : Form
	{
        // GUI
        public static int GUIWidth;
        /// <summary>
        /// Set together with GUIWidth in InitializeGUI, only when a display matches; both stay 0 if
        /// no screen matches.
        /// </summary>
        public static int GUIHeight;
        /// <summary>
        /// Assigned only after a display matches, just before windows and dialogs are loaded.
        /// </summary>
        public static Form GUIBaseRef;
        public static string ScreenName;
        private int currentMPwindow;
        private int PreviousMPwindow;
        /// <summary>
        /// InitializeGUI overwrites all four brightness values from MPDisplay2.xml, where the video
        /// default is 30 rather than this 70.
        /// </summary>
        private int BrightnessVideo = 70;
        private int BrightnessDay = 100;
        private int BrightnessNight = 50;
        private int BrightnessScreenSave = 0;
        private string SkinName = "Default";

        //Threads
        private System.Threading.Timer UpdateThread = null;
        /// <summary>
        /// Set true by the first tick that runs on the UI thread, and false by StopGUIthread.
        /// </summary>
        public static bool IsMainThreadRunning = false;
        public static bool IsWindowAnimating = false;

        //Splashscreen
        public static string splashmsg = "Loading....";

        //Dialog
        private int  ChannelChanged = -1;
        /// <summary>
        /// NewMPdialog is the last ActiveWindowEx seen and NewMPD2dialog its mapped MPDisplay2
        /// dialog (-1 when unmapped); CurrentMPdialog, currentMPD2dialog and MPD2dialogVisible
        /// record what DialogSwitcher has actually shown.
        /// </summary>
        private int NewMPD2dialog = -1;
        private int CurrentMPdialog = -1;
        private bool MPD2dialogVisible = false;
        private int NewMPdialog = -1;
        private int currentMPD2dialog = -1;
        private bool isChannelChanging = false;


        //Window Timeout
        public static int WindowMusic=0;
        /// <summary>
        /// Player window IDs read from WindowManager.xml in LoadWindows; an absent key gives 0.
        /// </summary>
        public static int WindowRadio=0;
        public static int WindowVideo=0;
        public static int WindowTV=0;
        public static int WindowRecording=0;
        public static int WindowCDA=0;
        public static int WindowDVD=0;
        /// <summary>
        /// MPDisplay2 window mapped to MediaPortal's active window, refreshed by UpdateGUI whenever
        /// that window changes; unmapped windows give 0, the window opened at start.
        /// </summary>
        public static int WindowUser=0;
        public static bool IsVideoWindow = false;
        public static bool IsMusicWindow=false;
        /// <summary>
        /// Counts down in 250 ms timer ticks; WindowSwitcher runs only once it reaches 0, so 4
        /// means about one second.
        /// </summary>
        private static int WindowTimout = 0;
        /// <summary>
        /// Configured timeout converted to ticks: 15 seconds times 4 ticks per second gives 60.
        /// </summary>
        private static int DefaultTimeout=0;

		private System.ComponentModel.IContainer components = null;

		public GUIBase()
		{
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();
            this.TopMost = true;
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.UserMouse, true);
            // The update timer is started only from Shown, so no tick runs before the windows and
            // dialogs exist.
            this.Shown += new EventHandler(GUIBase_Shown);
            this.UpdateStyles();
            splashmsg = "Loading Mediaportal Events....";
            StartMPevents();
            splashmsg = "Initialize MPDisplay2....";
            // The form and each window make their handles before their controls load, so the
            // labels that measure their text while loading are made inside them.
            CreateHandle();
            InitializeGUI();
            splashmsg = "Starting MPDisplay2....";
		}

        private void GUIBase_Shown(object sender, EventArgs e)
        {
            //Close Splashscreen
            if (MPD2Plugin.splashscreen.Visible)
            {
                // Closed only if still visible, so a splash screen already gone is left alone.
                MPD2Plugin.splashscreen.CloseSplashScreen();
            }

            //Start with desktop
            MPD2Utils.GetWindowByID(0).WindowOpen();

            //start update thread
            StartGUIthread();
        }

        #region Mediaportal Actions
        //Start Mediaportal Events
        private void StartMPevents()
        {
            //OnAction Event
            GUIGraphicsContext.OnNewAction += new OnActionHandler(GUIGraphicsContext_OnNewAction);

            //Player Event
            g_Player.PlayBackStarted += new MediaPortal.Player.g_Player.StartedHandler(g_Player_PlayBackStarted);
            g_Player.PlayBackEnded += new MediaPortal.Player.g_Player.EndedHandler(g_Player_PlayBackEnded);
            g_Player.PlayBackStopped += new MediaPortal.Player.g_Player.StoppedHandler(g_Player_PlayBackStopped);

            //OnProperyChanged
            GUIPropertyManager.OnPropertyChanged += new GUIPropertyManager.OnPropertyChangedHandler(GUIPropertyManager_OnPropertyChanged);

            //TV Event
            g_Player.TVChannelChanged += new g_Player.TVChannelChangeHandler(g_Player_TVChannelChanged);
            MPD2Log.Info("MediaPortal events started");

        }

        #region g_Player
        private void g_Player_TVChannelChanged()
        {
            ChannelChanged = 6;
            return;
        }
        #endregion

        private void GUIPropertyManager_OnPropertyChanged(string tag, string tagValue)
        {
            //Get Current Button
            if (tag.Equals("#highlightedbutton"))
            {
                // An empty highlighted button falls back to MediaPortal's #selecteditem, so
                // #MPTouch.Selecteditem always reflects some current selection.
                if (tagValue != "")
                {
                    GUIPropertyManager.SetProperty("#MPTouch.Selecteditem", tagValue);
                }
                else
                {
                    GUIPropertyManager.SetProperty("#MPTouch.Selecteditem", GUIPropertyManager.GetProperty("#selecteditem"));
                }
            }
            return;
        }

        //player_stop event
        private void g_Player_PlayBackStopped(g_Player.MediaType type, int stoptime, string filename)
        {
            // Runs before the timeout is set so the next switch cannot go back to a window of the
            // playback that just stopped.
            RemovePlayerPreviousWindows();
            // Four ticks, about one second, before WindowSwitcher re-evaluates which window fits
            // the new player state.
            WindowTimout = 4;
        }

        private void g_Player_PlayBackEnded(MediaPortal.Player.g_Player.MediaType type, string filename)
        {
            RemovePlayerPreviousWindows();
            WindowTimout = 4;
        }

        //player_start event
        private void g_Player_PlayBackStarted(g_Player.MediaType type, string filename)
        {
            WindowTimout = 4;
        }
        //Mediaportal received action
        private void GUIGraphicsContext_OnNewAction(MediaPortal.GUI.Library.Action action)
        {
            //By pass uses MP actions when player is music or radio
            if (g_Player.Playing && (g_Player.IsMusic || g_Player.IsCDA || g_Player.IsRadio))
            {
                // This handler runs on MediaPortal's thread, so showing a window is marshalled
                // with Invoke; up or down in a music window returns to the previous MPDisplay2
                // window.
                if (IsMusicWindow)
                {
                    if (action.wID == MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_DOWN || action.wID == MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_UP)
                    {
                        Invoke(new MethodInvoker(MPD2Utils.ShowPrevMPD2window));
                    }
                }
                else
                {
                    if (action.wID == MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_DOWN || action.wID == MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_UP || action.wID == MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_LEFT || action.wID == MediaPortal.GUI.Library.Action.ActionType.ACTION_MOVE_RIGHT)
                    {
                        // Arrow navigation outside a music window restarts the countdown, delaying
                        // the switch to the music window while the user moves around.
                        ResetWindowTimeout();
                    }
                }
            }
        }
        #endregion

        public void InitializeGUI()
        {
            try
            {
                using (MPD2XmlReadWrite setting = new MPD2XmlReadWrite(MPD2Utils.PathConfig + "MPDisplay2.xml"))
                {
                    SkinName = setting.GetValueAsString("PLUGIN SETTINGS", "Skin", "Default");
                    // Skin and image paths depend on the skin name, so they are set before any
                    // skin file is read.
                    MPD2Utils.PathSkin = Config.GetSubFolder(Config.Dir.Config, "MPDisplay2") + "\\Skin\\" + SkinName + "\\";
                    MPD2Utils.PathSkinImages = Config.GetSubFolder(Config.Dir.Config, "MPDisplay2") + "\\Skin\\" + SkinName + "\\Images\\";
                    //XML Values
                    int ScreenWidth = setting.GetValueAsInt("PLUGIN SETTINGS", "ScreenWidth", 1280);
                    int ScreenHeight = setting.GetValueAsInt("PLUGIN SETTINGS", "ScreenHeight", 720);
                    bool CustomResolution = setting.GetValueAsBool("PLUGIN SETTINGS", "CustomResolution", false);
                    // The default of 15 seconds becomes 60 ticks of the 250 ms timer.
                    DefaultTimeout = setting.GetValueAsInt("PLUGIN SETTINGS", "WindowTimeout", 15) * 4;
                    ScreenName = setting.GetValueAsString("PLUGIN SETTINGS", "Display", "");
                    BrightnessVideo = setting.GetValueAsInt("PLUGIN SETTINGS", "BrightnessVideo", 30);
                    BrightnessDay = setting.GetValueAsInt("PLUGIN SETTINGS", "BrightnessDay", 100);
                    BrightnessNight = setting.GetValueAsInt("PLUGIN SETTINGS", "BrightnessNight", 50);
                    BrightnessScreenSave = setting.GetValueAsInt("PLUGIN SETTINGS", "BrightnessScreenSave", 0);
                    if (setting.GetValueAsBool("PLUGIN SETTINGS", "HideCursor", false))
                        Cursor.Hide();


                    //Find display to use.
                    Screen[] myscreens = Screen.AllScreens;

                    for (int i = 0; i < myscreens.Length; i++)
                    {
                        Screen screen = myscreens[i];

                        // The first screen whose device name starts with the configured name is
                        // used; the return below ends the search there.
                        if (screen.DeviceName.StartsWith(ScreenName))
                        {
                            MPD2Log.Info("MPDisplay2: Display Found ");


                            // With a custom resolution the configured width and height are kept
                            // and the form is offset inside the screen, e.g. a screen at (1920,0)
                            // with offsets (10,20) puts the form at (1930,20).
                            if (CustomResolution)
                            {
                                int X = setting.GetValueAsInt("PLUGIN SETTINGS", "ScreenOffSetX", 0);
                                int Y = setting.GetValueAsInt("PLUGIN SETTINGS", "ScreenOffSetY", 0);

                                Point pc = new Point(screen.Bounds.Location.X + X, screen.Bounds.Location.Y + Y);
                                this.Location = pc;
                                MPD2Log.Info("MPDisplay2: Custom resolution set" + pc.ToString() + " " + new Size(ScreenWidth, ScreenHeight).ToString());
                            }
                            else
                            {
                                // Otherwise the form covers the whole matched screen and its
                                // bounds replace the configured size.
                                this.Location = screen.Bounds.Location;
                                ScreenWidth = screen.Bounds.Width;
                                ScreenHeight = screen.Bounds.Height;

                                MPD2Log.Info("MPDisplay2: Resolution set" + screen.Bounds.ToString());
                            }
                            GUIHeight = ScreenHeight;
                            GUIWidth = ScreenWidth;




                            // Windows and dialogs are added before Scale so they are resized with
                            // the form, e.g. 1920 / 1280 gives 1.5 across; the background is made
                            // afterwards so its bitmap matches the scaled size.
                            GUIBaseRef = this;
                            //load control in windows
                            LoadWindows();
                            //Load control for dialogs
                            LoadDialogs();
                            //Set resolution
                            this.Scale(new SizeF((float)ScreenWidth / this.Width, (float)ScreenHeight / this.Height));
                            //Set background image
                            LoadGUIBackground();
                            MPD2Log.Info("MPDisplay2: Initialized");
                            // Stops after the first match; when no screen matches, nothing is
                            // loaded and the form stays at its designer size.
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading settings or loading skins is logged and not rethrown,
                // leaving the form partly set up.
                MPD2Log.Error("MPDisplay2: InitializeGUI Failed " + ex);
            }
        }

        public void LoadWindows()
        {
            splashmsg = "Loading Windows....";
            using (MPD2XmlReadWrite WIN = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "WindowManager.xml"))
            {
                // These IDs decide which MPDisplay2 window WindowSwitcher shows for each kind of
                // playback.
                WindowMusic = WIN.GetValueAsInt("WindowVisibility", "Player.IsMusic", 0);
                WindowRadio = WIN.GetValueAsInt("WindowVisibility", "Player.IsRadio", 0);
                WindowVideo = WIN.GetValueAsInt("WindowVisibility", "Player.IsVideo", 0);
                WindowTV = WIN.GetValueAsInt("WindowVisibility", "Player.IsTV", 0);
                WindowRecording = WIN.GetValueAsInt("WindowVisibility", "Player.IsTVrecording", 0);
                WindowCDA = WIN.GetValueAsInt("WindowVisibility", "Player.IsCDA", 0);
                WindowDVD = WIN.GetValueAsInt("WindowVisibility", "Player.IsDVD", 0);


                // Sections Window0 to Window49 are probed; a section whose skin file is missing
                // from the skin folder is skipped, so gaps in the numbering are allowed.
                for (int i = 0; i < 50; i++)
                {
                    string window = "Window" + i.ToString();

                    string skinfile = WIN.GetValueAsString(window, "SkinXML", "");



                    if (File.Exists(MPD2Utils.PathSkin + skinfile))
                    {
                        splashmsg = "Loading " + skinfile + "....";
                        MPD2Log.Info("Window SkinFile (" + skinfile + ") Loaded ");
                        MPD2_Window curWindow = new MPD2_Window();
                        // Added to the form before its skin controls load, in keeping with the
                        // handle order noted in the constructor.
                        this.Controls.Add(curWindow);
                        curWindow.TimeOutOverride = WIN.GetValueAsBool(window, "OverrideTimeout", false);
                        curWindow.Name = WIN.GetValueAsString(window, "Name", "");
                        // A missing ID gives -2, so such a window never matches a looked-up ID of
                        // 0 or above.
                        curWindow.WindowID = WIN.GetValueAsInt(window, "ID", -2);
                        curWindow.LoadSkinControls(WIN.GetValueAsString(window, "SkinXML", ""));
                        // Every window starts hidden; WindowOpen and ShowMPD2window make one
                        // visible later.
                        curWindow.Visible = false;
                    }


                }
            }
        }

        public void LoadDialogs()
        {
            splashmsg = "Loading Dialogs....";
            using (MPD2XmlReadWrite DIA = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "DialogManager.xml"))
            {
                // Same probing as LoadWindows over Dialog0 to Dialog49, except that a missing
                // dialog ID gives 0.
                for (int i = 0; i < 50; i++)
                {
                    string dialog = "Dialog" + i.ToString();

                    string skinfile = DIA.GetValueAsString(dialog, "SkinXML", "");



                    if (File.Exists(MPD2Utils.PathSkin + skinfile))
                    {
                        splashmsg = "Loading " + skinfile + "....";
                        MPD2Log.Info("Dialog SkinFile (" + skinfile + ") Loaded ");
                        MPD2_Dialog curDialog = new MPD2_Dialog();
                        this.Controls.Add(curDialog);
                        curDialog.Name = DIA.GetValueAsString(dialog, "Name", "");
                        curDialog.DialogID = DIA.GetValueAsInt(dialog, "ID", 0);
                        curDialog.LoadSkinControls(DIA.GetValueAsString(dialog, "SkinXML", ""));
                        curDialog.Visible = false;
                    }


                }
            }
        }

        private void LoadGUIBackground()
        {
            //load Images
            using (MPD2XmlReadWrite IMAGE = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml"))
            {

                // The image name comes from GlobalSettings.xml and is resolved against the skin's
                // Images folder.
                string imagefile = MPD2Utils.PathSkinImages + IMAGE.GetValueAsString("General", "BackgroundImage", "");
                if (File.Exists(imagefile))
                {
                    // The file is copied into a bitmap stretched to the form's current size, and
                    // the source is disposed right away, leaving the file free.
                    using (Image source = Image.FromFile(imagefile))
                        this.BackgroundImage = new Bitmap(source, this.Size);
                }
                else
                {
                    // A missing or empty image setting clears any earlier background.
                    this.BackgroundImage = null;
                }
            }
        }

        private void StartGUIthread()
        {
            if (UpdateThread == null)
            {
                // First tick fires at once, then every 250 ms; the null check keeps repeated calls
                // from starting a second timer.
                UpdateThread = new System.Threading.Timer(GUIupdateThread, null, 0, 250);
                MPD2Log.Info("GUI Thread Started");
            }
        }

        public void StopGUIthread()
        {
            if (UpdateThread != null)
            {
                IsMainThreadRunning = false;
                // Disposing the timer stops further ticks.
                UpdateThread.Dispose();
            }
        }

        private void GUIupdateThread(object state)
        {
            // Ticks are ignored while MediaPortal is shutting down.
            if (GUIGraphicsContext.CurrentState != GUIGraphicsContext.State.STOPPING)
            {
                UpdateGUI();
            }
        }

        private void UpdateGUI()
        {
            // Timer ticks arrive on a thread-pool thread, so the else branch re-enters this method
            // on the UI thread through Invoke, where the controls can be touched.
            if (!this.InvokeRequired)
            {
                IsMainThreadRunning = true;

                //Switch windows when mediaportal change current window
                if (currentMPwindow != GUIWindowManager.ActiveWindow)
                {
                    // WindowManager.xml is read only when MediaPortal's active window changes, not
                    // on every tick.
                    currentMPwindow = GUIWindowManager.ActiveWindow;
                    using (MPD2XmlReadWrite WIN = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "WindowManager.xml"))
                    {
                        // The key is built from MediaPortal's window ID, e.g. window 25 looks up
                        // MPWindowID.Is25 under WindowVisibility.
                        WindowUser = WIN.GetValueAsInt("WindowVisibility", "MPWindowID.Is" + currentMPwindow.ToString(), 0);
                    }

                }




                //Check if there is a current window to work on.
                if (MPD2Utils.GetCurretWindow() != null)
                {
                    //Check if current isn't hide by dialog
                    if (!GUIWindowManager.IsRouted)
                    {
                        //Switch windows with differents timeouts
                        if (WindowTimout <= 0)
                        {
                            // The countdown only runs while MediaPortal's window is not routed to
                            // a dialog, so an open dialog pauses window switching.
                            WindowSwitcher();
                        }
                        else
                        {
                            if (WindowTimout > 0)
                            {
                                // One tick consumed; with DefaultTimeout 60 the switch happens
                                // about 15 seconds after the last reset.
                                WindowTimout--;
                            }
                        }
                    }

                    // Dialogs are followed on every tick with a current window, even while a
                    // dialog routes MediaPortal's input.
                    DialogSwitcher();

                   
                }
            }
            else
            {
                this.Invoke(new MethodInvoker(UpdateGUI));
            }
        }




        //Reset window timeout counter
        public static void ResetWindowTimeout()
        {
            // Restarts the countdown from the configured value; callers include the action handler
            // and WindowSwitcher.
            WindowTimout = DefaultTimeout;
        }

        public void WindowSwitcher()
        {
            // No switching happens while a window animation is in progress; brightness is left for
            // a later tick too.
            if (!IsWindowAnimating)
            {
                // Audio playback comes first; each branch switches only when the current window
                // differs, so repeated ticks do not reopen the same window.
                if (g_Player.Playing && (g_Player.IsMusic || g_Player.IsCDA || g_Player.IsRadio))
                {
                    IsVideoWindow = false;
                    if (!g_Player.IsExternalPlayer)
                    {
                        // CD audio is tested first, and the music branch below excludes CD and
                        // radio, so each audio type gets its own window.
                        if (g_Player.IsCDA && MPD2Utils.GetCurretWindow().WindowID != WindowCDA)
                        {
                            MPD2Utils.ShowMPD2window(WindowCDA);
                            IsMusicWindow = true;
                        }
                        else if (g_Player.IsMusic && !g_Player.IsCDA && !g_Player.IsRadio && MPD2Utils.GetCurretWindow().WindowID != WindowMusic)
                        {
                            MPD2Utils.ShowMPD2window(WindowMusic);
                            IsMusicWindow = true;
                        }
                        else if (g_Player.IsRadio && MPD2Utils.GetCurretWindow().WindowID != WindowRadio)
                        {
                            MPD2Utils.ShowMPD2window(WindowRadio);
                            IsMusicWindow = true;
                        }
                    }
                }
                else if ((g_Player.Playing || GUIGraphicsContext.IsPlayingVideo) && GUIGraphicsContext.IsFullScreenVideo)
                {
                    // Full-screen video branch: TV, then recording, then DVD or DVD menu, then
                    // other video, each to its mapped window.
                    IsMusicWindow = false;
                    if (!g_Player.IsExternalPlayer)
                    {
                        if (g_Player.IsTV && !g_Player.IsTVRecording && MPD2Utils.GetCurretWindow().WindowID != WindowTV)
                        {
                            MPD2Utils.ShowMPD2window(WindowTV);
                            IsVideoWindow = false;
                        }
                        else if (g_Player.IsTVRecording && MPD2Utils.GetCurretWindow().WindowID != WindowRecording)
                        {
                            MPD2Utils.ShowMPD2window(WindowRecording);
                            IsVideoWindow = false;
                        }
                        else if ((g_Player.IsDVD || g_Player.IsDVDMenu) && MPD2Utils.GetCurretWindow().WindowID != WindowDVD)
                        {
                            MPD2Utils.ShowMPD2window(WindowDVD);
                            IsVideoWindow = false;
                        }
                        else if (g_Player.IsVideo && MPD2Utils.GetCurretWindow().WindowID != WindowVideo)
                        {
                            MPD2Utils.ShowMPD2window(WindowVideo);
                            IsVideoWindow = false;
                        }
                    }
                }
                else
                {
                    // Playback that is neither audio nor full-screen video leaves the current
                    // window unchanged.
                    if (!g_Player.Playing)
                    {
                        if (MPD2Utils.GetCurretWindow().WindowID != WindowUser)
                        {
                            IsVideoWindow = false;
                            IsMusicWindow = false;
                            MPD2Utils.ShowMPD2window(WindowUser);
                            // A window without TimeOutOverride holds for the full timeout; one
                            // with it sets the countdown to 0, so WindowSwitcher runs again on the
                            // next tick.
                            if (MPD2Utils.GetWindowByID(WindowUser).TimeOutOverride == false)
                            {
                                ResetWindowTimeout();
                            }
                            else
                            {
                                MPD2Utils.ShowMPD2window(WindowUser);
                                WindowTimout = 0;
                            }
                        }
                    }


                }
                // Brightness is re-checked on every switcher run, whether or not a window changed.
                ScreenBrightness();
            }

        }

        public void DialogSwitcher()
        {
            // ActiveWindowEx includes MediaPortal dialogs. DialogManager.xml is read only when it
            // changes, and an unmapped dialog gives -1.
            if (NewMPdialog != GUIWindowManager.ActiveWindowEx)
            {
                // ActiveWindowEx is cached so DialogManager.xml is reread only when it changes.
                NewMPdialog = GUIWindowManager.ActiveWindowEx;
                using (MPD2XmlReadWrite DIA = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "DialogManager.xml"))
                {

                    NewMPD2dialog = DIA.GetValueAsInt("DialogVisibility", "MPDialogID.Is" + NewMPdialog.ToString(), -1);

                }

            }


            // A mapped dialog is shown or hidden only when MediaPortal's dialog differs from the
            // one recorded as shown.
            if (NewMPD2dialog != -1)
            {
                if (NewMPdialog != CurrentMPdialog)
                {
                    // Switching straight from one mapped dialog to another takes two ticks: this
                    // tick calls ShowMPD2dialog with the old ID and clears the record, the next
                    // shows the new one.
                    if (MPD2dialogVisible == true)
                    {
                        MPD2Utils.ShowMPD2dialog(currentMPD2dialog);
                        currentMPD2dialog = -1;
                        CurrentMPdialog = -1;
                        MPD2dialogVisible = false;
                    }
                    else if (MPD2dialogVisible == false)
                    {
                        // The MediaPortal dialog ID is recorded with the shown dialog, so later
                        // ticks with the same dialog do nothing.
                        MPD2Utils.ShowMPD2dialog(NewMPD2dialog);
                        currentMPD2dialog = NewMPD2dialog;
                        CurrentMPdialog =NewMPdialog;
                        MPD2dialogVisible = true;
                    }
                }
            }
            else
            {
                // MediaPortal is on an unmapped window, so any dialog still shown is passed to
                // ShowMPD2dialog again and the record cleared.
                if (NewMPD2dialog == -1)
                {
                    if (MPD2dialogVisible == true)
                    {
                        MPD2Utils.ShowMPD2dialog(currentMPD2dialog);
                        MPD2dialogVisible = false;
                        currentMPD2dialog = -1;
                        CurrentMPdialog = -1;
                    }

                }
            }


            // While ActiveWindowEx is either of these IDs the flag stays set; the first tick after
            // leaving them calls UpdateTVinfo once and clears it.
            if (NewMPdialog == 600 || NewMPdialog == 761)
            {
                if (isChannelChanging == false)
                {
                    isChannelChanging = true;
                }

            }
            else
            {
                if (isChannelChanging == true)
                {
                    MPD2Utils.UpdateTVinfo();
                    isChannelChanging = false;
                }

            }
        }

        private void ScreenBrightness()
        {
            if (GUIGraphicsContext.IsFullScreenVideo)
            {
                // Only calls SetScreenBrightness when the level differs, so an unchanged level is
                // not set again every tick.
                if (MPD2Utils.CurrentScreenBright != BrightnessVideo)
                {
                    MPD2Utils.SetScreenBrightness(BrightnessVideo);
                }
            }
            else
            {
                // Whole hours above 18 or below 6 use night brightness; at 18:30 the hour
                // truncates to 18, so day brightness still applies until 19:00.
                if ((int)DateTime.Now.TimeOfDay.TotalHours > 18 || (int)DateTime.Now.TimeOfDay.TotalHours < 6)
                {
                    if (MPD2Utils.CurrentScreenBright != BrightnessNight)
                    {
                        MPD2Utils.SetScreenBrightness(BrightnessNight);
                    }


                }
                else if ((int)DateTime.Now.TimeOfDay.TotalHours > 6 || (int)DateTime.Now.TimeOfDay.TotalHours < 18)
                {
                    // Every hour from 6 to 18 arrives here and uses day brightness.
                    if (MPD2Utils.CurrentScreenBright != BrightnessDay)
                    {
                        MPD2Utils.SetScreenBrightness(BrightnessDay);
                    }
                }
            }

        }

        // Going back after playback must not land on a player window.
        private void RemovePlayerPreviousWindows()
        {
            // Removes all entries equal to any player window ID from the back history, wherever
            // they occur; user windows stay in it.
            MPD2Utils.PrevWindowList.RemoveAll(id => id == WindowMusic || id == WindowRadio || id == WindowVideo || id == WindowTV ||
                                                     id == WindowRecording || id == WindowCDA || id == WindowDVD);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // GUIBase
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(1280, 720);
            this.ControlBox = false;
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GUIBase";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "MPDisplay2";
            this.TopMost = true;
            this.ResumeLayout(false);

		}
		#endregion

	}
}
