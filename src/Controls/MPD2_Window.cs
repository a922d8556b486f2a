/*
 * Builds one full-screen display page from a skin XML file and keeps its child controls shown or
 * hidden to match player state. LoadSkinControls reads up to one hundred numbered control
 * sections, creates each control hidden, and starts a timer. Every two seconds the timer runs
 * ControlManager on the UI thread, which reads each control's Visible rule again and applies it.
 * WindowOpen slides a snapshot of the current page out to the left and a snapshot of this page in
 * from the right, then shows the real page. The static GUIBase.IsWindowAnimating flag stops a
 * second opening from starting while one is running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MediaPortal.GUI.Library;
using MediaPortal.Util;
using MediaPortal.Player;
using System.IO;
using System.Threading;
using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.Controls
{
    /// <summary>
    /// Page container whose child controls come from the skin file named in LoadSkinControls; their
    /// Name values are the section tokens that ControlManager reads again.
    /// </summary>
    public class MPD2_Window : Control
    {
        
        /// <summary>
        /// Identifier pushed onto MPD2Utils.PrevWindowList when another page opens while this one
        /// is the current window.
        /// </summary>
        private int windowId = 0;
        /// <summary>
        /// Only stored and returned through TimeOutOverride here.
        /// </summary>
        private bool timeoutOverride = false;
        /// <summary>
        /// Temporary picture box that carries the page snapshots during the opening animation; it
        /// exists only between AnimateWindow and wait_TransitionCompletedEvent.
        /// </summary>
        private PictureBox anibox = null;
        /// <summary>
        /// Thread-pool timer behind the periodic visibility refresh; it is null whenever the
        /// refresh is stopped.
        /// </summary>
        private System.Threading.Timer timer = null;
        private bool IsWindowLoaded = false;
        /// <summary>
        /// Skin file name relative to MPD2Utils.PathSkin; ControlManager opens it again on every
        /// pass, so it must be set before the timer first fires.
        /// </summary>
        private string SkinXml = "";
        private System.ComponentModel.IContainer components = null;

        public MPD2_Window()
        {
            InitializeComponent();

            // User painting together with optimized double buffering and painting only in WM_PAINT
            // cuts flicker when the page redraws.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.UserPaint, true);
            // WinForms only accepts a transparent BackColor when this style is set, so it must
            // come before the assignment below.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            DoubleBuffered = true;
            BackColor = Color.Transparent;
            // Applies the style bits set above to the control.
            UpdateStyles();
        }

        public bool TimeOutOverride
        {
            get { return timeoutOverride; }
            set { timeoutOverride = value; }
        }
        public int WindowID
        {
            get 
            {
                return windowId;
            }
            set
            {
                windowId = value;
            }
        }

        /// <summary>
        /// Must run before the page is first shown; every child control is created hidden, and
        /// ControlManager later decides which of them to show.
        /// </summary>
        public void LoadSkinControls(string skinXml)
        {
            IsWindowLoaded = false;
            // Gives the control a window handle, which InvokeRequired and Invoke in ControlManager
            // need when the timer calls them from a pool thread.
            CreateHandle();
            SkinXml = skinXml;
            MPD2XmlReadWrite XmlReader = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml);
            try
            {
                string imgpath = MPD2Utils.PathSkinImages + XmlReader.GetValueAsString("General", "BackgroundImage", "");
                if (File.Exists(imgpath))
                {
                    // The bitmap is copied at GUI size and the source is disposed, so the image
                    // file does not stay locked.
                    using (Image source = Image.FromFile(imgpath))
                        this.BackgroundImage = new Bitmap(source, new Size(GUIBase.GUIWidth, GUIBase.GUIHeight));
                }

                // Reads sections Control0 through Control99 in order; a section with a missing or
                // unknown Type is skipped. Each control is brought to the front as it is added, so
                // a higher number draws above a lower one.
                for (int cnt = 0; cnt < 100; cnt++)
                {
                    string token = "Control" + cnt.ToString();
                    if (XmlReader.GetValueAsString(token, "Type", "") == "ListControl")
                    {
                        MPD2_ListControl ctrl = new MPD2_ListControl();
                        ctrl.Name = token;
                        // The control joins Controls before LoadSettings runs, and its Name holds
                        // the section token that ControlManager uses to find its Visible rule.
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "Image")
                    {
                        MPD2_Image ctrl = new MPD2_Image();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "Label")
                    {
                        MPD2_Label ctrl = new MPD2_Label();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "HeaderLabel")
                    {
                        MPD2_HeaderLabel ctrl = new MPD2_HeaderLabel();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "Button")
                    {
                        MPD2_Button ctrl = new MPD2_Button();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "Progress")
                    {
                        MPD2_ProgessBar ctrl = new MPD2_ProgessBar();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "Volume")
                    {
                        MPD2_VolumeBar ctrl = new MPD2_VolumeBar();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "TrackBar")
                    {
                        MPD2_TrackBar ctrl = new MPD2_TrackBar();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "Equalizer")
                    {
                        MPD2_Equalizer ctrl = new MPD2_Equalizer();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                    if (XmlReader.GetValueAsString(token, "Type", "") == "TVprogress")
                    {
                        MPD2_TVprogress ctrl = new MPD2_TVprogress();
                        ctrl.Name = token;
                        this.Controls.Add(ctrl);
                        ctrl.LoadSettings(skinXml, token);
                        ctrl.BringToFront();
                        ctrl.Parent = this;
                        ctrl.Visible = false;
                        continue;
                    }
                }
            }
            finally
            {
                // The reader is disposed even when a section throws; in that case IsWindowLoaded
                // stays false and the timer is not started.
                if (XmlReader != null)
                    XmlReader.Dispose();
            }
            IsWindowLoaded = true;

            // Starts the refresh even while the page is still hidden; later changes to Visible
            // start or stop it in OnVisibleChanged.
            StartThread();
        }
        /// <summary>
        /// Opens this page on top of the current one and records the current page's ID in
        /// PrevWindowList. It does nothing while an animation runs or when this page is already
        /// visible.
        /// </summary>
        public void WindowOpen()
        {
            if (!GUIBase.IsWindowAnimating)
            {
                if (!Visible)
                {
                    if (MPD2Utils.GetCurretWindow() != null)
                    {
                        MPD2Utils.PrevWindowList.Add(MPD2Utils.GetCurretWindow().WindowID);
                    }
                    AnimateWindow();
                }
            }
        }

        /// <summary>
        /// Same opening animation, but this overload removes the newest PrevWindowList entry
        /// instead of adding one, and only when a current window exists and the list is not empty.
        /// </summary>
        public void WindowOpen(bool isPrevious)
        {
            if (!GUIBase.IsWindowAnimating)
            {
                if (!Visible)
                {
                    if (MPD2Utils.GetCurretWindow() != null)
                    {
                        if (MPD2Utils.PrevWindowList.Count > 0)
                        {
                            MPD2Utils.PrevWindowList.RemoveAt(MPD2Utils.PrevWindowList.Count - 1);
                        }
                    }

                    AnimateWindow();
                }
            }
        }

        /// <summary>
        /// Begins a chain of three transitions whose completion handlers run in turn: slide the old
        /// page out, slide this page in, pause, then show the page.
        /// </summary>
        private void AnimateWindow()
        {
            // Set first so that both WindowOpen overloads turn away further calls until
            // wait_TransitionCompletedEvent clears the flag.
            GUIBase.IsWindowAnimating = true; 
            
            anibox = new System.Windows.Forms.PictureBox();
            GUIBase.GUIBaseRef.Controls.Add(anibox);
            //get the image of the current window on screen
            anibox.Location = new Point(0, 0);
            anibox.Size = GUIBase.GUIBaseRef.Size;
            anibox.BackgroundImageLayout = ImageLayout.Stretch;
            // Snapshot of the page on screen now; at a 1280 by 720 GUI, scaling by 0.9 makes it
            // 1152 by 648, centred at Left 64 and Top 36.
            anibox.BackgroundImage = MPD2Utils.GetAnimationImage(MPD2Utils.GetCurretWindow());
            //scale it down with 10% 
            anibox.Scale(new SizeF(0.9f, 0.9f));
            //center it on screen
            anibox.Location = new Point((GUIBase.GUIWidth - anibox.Width) / 2, (GUIBase.GUIHeight - anibox.Height) / 2);
            //animate it 
            Transition t = new Transition(new TransitionType_EaseInEaseOut(200));
            // Moves the snapshot's Left from 64 to -1280 in 200 ms, which takes it fully off
            // screen to the left.
            t.add(anibox, "Left", -GUIBase.GUIWidth);
            t.TransitionCompletedEvent += new EventHandler<Transition.Args>(removeOld_TransitionCompletedEvent);
            t.run();
        }

        //after The previous window animation is complete
        void removeOld_TransitionCompletedEvent(object sender, Transition.Args e)
        { 
            //reset the animation picture box so we can animate the new window
            anibox.Location = new Point(GUIBase.GUIWidth, anibox.Top);
            // The old snapshot is disposed only after the new one is assigned, so the picture box
            // never holds a disposed image.
            Image oldSnapshot = anibox.BackgroundImage;
            anibox.BackgroundImage = MPD2Utils.GetAnimationImage(this);
            if (oldSnapshot != null) oldSnapshot.Dispose();

            //animate it 
            Transition t = new Transition(new TransitionType_EaseInEaseOut(200));
            // Slides this page's snapshot from the right edge to the centre; at a width of 1280
            // the target Left is (1280 - 1152) / 2 = 64.
            t.add(anibox, "Left", (GUIBase.GUIWidth - anibox.Width) / 2);
            t.TransitionCompletedEvent += new EventHandler<Transition.Args>(addNew_TransitionCompletedEvent);
            t.run();

        }

        // after the next window animation is complete
        void addNew_TransitionCompletedEvent(object sender, Transition.Args e)
        {
            //set the animation pictur box
            anibox.Scale(new SizeF((float)GUIBase.GUIWidth / anibox.Width, (float)GUIBase.GUIHeight / anibox.Height));
            // Scaling by GUIWidth / Width, for example 1280 / 1152, brings the box back to full
            // size, and it is then pinned at the origin.
            anibox.Location = new Point(0, 0);

            //wait briefly
            Transition t = new Transition(new TransitionType_Linear(50));
            // Moves Left from 0 to 0 over 50 ms, so this transition only acts as a short pause
            // before its completion handler runs.
            t.add(anibox, "Left", 0);
            t.TransitionCompletedEvent += new EventHandler<Transition.Args>(wait_TransitionCompletedEvent);
            t.run();
        }

        // after the wait time is complete
        void wait_TransitionCompletedEvent(object sender, Transition.Args e)
        {
            // The real page is painted and made visible under the snapshot before the snapshot is
            // removed, so it appears in place of the full-size snapshot.
            Refresh();
            // Making the page visible also restarts the refresh timer through OnVisibleChanged.
            Visible = true;
            
            if (anibox != null)
            {
                anibox.Visible = false;
                GUIBase.GUIBaseRef.Controls.Remove(anibox);
                // The picture box holds this page's snapshot here; the earlier snapshot was
                // already disposed in removeOld_TransitionCompletedEvent.
                if (anibox.BackgroundImage != null) anibox.BackgroundImage.Dispose();
                anibox.Dispose();

            }
            anibox = null;

            GUIBase.IsWindowAnimating = false;
            // Applies the visibility rules at once instead of waiting up to two seconds for the
            // next timer tick.
            ControlManager();
        }        

        private void StartThread()
        {
            if (timer == null)
            {
                // The first refresh comes after 1000 ms and then every 2000 ms; the null check
                // keeps repeated calls from creating a second timer.
                timer = new System.Threading.Timer(new TimerCallback(UpdateControls), null, 1000, 2000);
            }
        }
        private void StopThread()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread and skips the pass while MediaPortal is stopping or the
        /// main thread is not running.
        /// </summary>
        private void UpdateControls(Object state)
        {
            if (GUIGraphicsContext.CurrentState != GUIGraphicsContext.State.STOPPING && GUIBase.IsMainThreadRunning == true)
            {
               ControlManager();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Only a visible page keeps refreshing; hiding it disposes the timer.
            if (Visible)
            {
                StartThread();
            }
            else
            {
                StopThread();
            }
        }


        private void ControlManager()
        {
            // Timer ticks arrive on a pool thread, so the method re-enters itself on the UI thread
            // before it touches any control.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ControlManager));
                return;
            }
            MPD2XmlReadWrite XmlReader = new MPD2XmlReadWrite(MPD2Utils.PathSkin + SkinXml ); 
            try
            {

                foreach (Control ctrl in this.Controls)
                {
                    // Stops partway through the list when the main thread ends; controls already
                    // handled keep their new state.
                    if (GUIBase.IsMainThreadRunning == false)
                        break;

                    //Show if player is playing and a specific condition
                    string visible = XmlReader.GetValueAsString(ctrl.Name, "Visible", "True");
                    // A missing Visible key counts as "True". In this branch a false player
                    // condition leaves the control as it is; only player.IsTVRecording also hides,
                    // and an unrecognised player. value changes nothing.
                    if (visible.StartsWith("player.") && g_Player.Playing)
                    {
                        if (visible == "player.IsVideo")
                        {
                            if (g_Player.IsVideo)
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                        }                      
                        else if (visible == "player.IsTV")
                        {
                            if (g_Player.IsTV)
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                        }                      
                        else if (visible == "player.IsTimeShifting")
                        {
                            if (g_Player.IsTimeShifting)
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                        }
                        else if (visible == "player.IsRadio")
                        {
                            if (g_Player.IsRadio)
                            { 
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                        }
                        else if (visible == "player.IsMusic")
                        {
                            if (g_Player.IsMusic)                           
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                        }
                        else if (visible == "player.IsDVD")
                        {
                            if (g_Player.IsDVD)
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                        }
                        else if (visible == "player.IsCDA")
                        {
                            if (g_Player.IsCDA)
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                        }
                        else if (visible == "player.IsTVRecording")
                        {
                            if (MPD2Utils.IsCaptureCardRecording() == true)
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                            else
                            {
                                if (ctrl.Visible) ctrl.Visible = false;
                            }
                        }
                        else if (visible == "player.IsPlaying")
                        {
                            if (g_Player.Playing) 
                            {  
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                        }
                    }

                    // Player is not playing: hide unless recording or timeshifting
                    else if (visible.StartsWith("player.") && !g_Player.Playing)
                    {
                        // When nothing is playing, only recording and timeshifting rules can show
                        // a control; every other player. rule hides it.
                        if (visible == "player.IsTVRecording")
                        {
                            if (MPD2Utils.IsCaptureCardRecording() == true)
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                            else
                            {
                                if (ctrl.Visible) ctrl.Visible = false;
                            }
                        }
                        else if (visible == "player.IsTimeShifting")
                        {
                            if (g_Player.IsTimeShifting)
                            {
                                if (!ctrl.Visible) ctrl.Visible = true;
                            }
                            else
                            {

                                if (ctrl.Visible) ctrl.Visible = false;
                            }
                        }
                        else
                        {
                            if (ctrl.Visible) ctrl.Visible = false;
                        }
                    }

                    //show control if
                    else if (visible == "True")
                    {
                        if (!ctrl.Visible) ctrl.Visible = true;
                    }

                    //hide control if
                    else if (visible == "False")
                    {
                        if (ctrl.Visible) ctrl.Visible = false;
                    }

                    //show controle if connected to internet
                    else if (visible == "Has.Internet")
                    {
                        // This rule sets visibility on every pass, whichever way it goes; rules
                        // other than the ones handled above leave the control unchanged.
                        ctrl.Visible = Win32API.IsConnectedToInternet();
                    }
                }
            }
            finally
            {
                if (XmlReader != null)
                    XmlReader.Dispose();
            }
        }

        /// <summary>
        /// Disposes the designer container and then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MPD2_Window
            // 
            this.MinimumSize = new System.Drawing.Size(1280, 720);
            this.Name = "MPD2_Window";
            this.Size = new System.Drawing.Size(1280, 720);
            this.ResumeLayout(false);
        }
        #endregion




    }
}
