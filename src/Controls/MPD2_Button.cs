/*
 * A skinnable button panel. It reads its background image, text colours, font, position and
 * commands from skin XML files, and it draws its label itself. The constructor applies the shared
 * "Button" section of GlobalSettings.xml through LoadDefault, and a later LoadSettings call
 * overrides that with one control's own section. A mouse press starts a shrink transition, and
 * only when that transition completes does SendCommand fire the configured actions. The
 * IsAnimating flag ignores presses made while a transition is running, so each completed animation
 * sends one set of commands.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.IO;

using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.Controls
{
    public class MPD2_Button : Panel
    {
        #region Variables

        /// <summary>
        /// Each ID left at -1 means "not configured", and SendCommand skips it.
        /// </summary>
        private int actionID = -1;
        private int action2ID = -1;
        private int action3ID = -1;
        private int MPwindowID = -1;
        /// <summary>
        /// Besides -1, the value -2 has a meaning here: it shows the previous MPD2 window instead
        /// of a numbered one.
        /// </summary>
        private int MPD2windowID = -1;
        private int MPD2dialogID = -1;
        /// <summary>
        /// "-" means no program to launch.
        /// </summary>
        private string runProgram = "-";

        /// <summary>
        /// Set when a transition starts and cleared when it completes.
        /// </summary>
        private bool IsAnimating = false;

        private Color textColor1 = Color.Silver;
        private Color textColor2 = Color.Black;
        private int fontSize = 10;
        private String label = "";
        private String fontName = "Microsoft Sans Serif";

        private IContainer components = null;

        #endregion

        #region Constructor
        public MPD2_Button()
        {
            this.InitializeComponent();

            // UserPaint and double buffering let OnPaint draw the label without flicker. WinForms
            // rejects a transparent BackColor unless SupportsTransparentBackColor is set first, so
            // that style must come before the next line.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
            this.BackgroundImageLayout = ImageLayout.Stretch;

            this.LoadDefault();
        }

        private void LoadDefault()
        {
            // If the "Image" key is missing, imgFile is just the images directory. File.Exists
            // returns false for a directory, so the button then has no background image.
            using (MPD2XmlReadWrite settings = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml"))
            {
                String ctrlName = "Button";

                String imgFile = (MPD2Utils.PathSkinImages + settings.GetValueAsString(ctrlName, "Image", ""));

                if (File.Exists(imgFile))
                {
                    // The file-backed image is copied into a new Bitmap of the current size and
                    // then disposed, so the image file is not kept open.
                    using (Image source = Bitmap.FromFile(imgFile))
                        this.BackgroundImage = new Bitmap(source, this.Size);
                }

                textColor1 = Color.FromName(settings.GetValueAsString(ctrlName, "TextColor1", "Silver"));
                textColor2 = Color.FromName(settings.GetValueAsString(ctrlName, "TextColor2", "Black"));
                fontSize = settings.GetValueAsInt(ctrlName, "FontSize", this.fontSize);

                // fontName changes only when an installed family name matches the setting exactly;
                // otherwise the previous font is kept.
                foreach (FontFamily f in FontFamily.Families)
                {
                    if (f.Name == settings.GetValueAsString(ctrlName, "Font", fontName))
                    {
                        fontName = f.Name;
                    }
                }
            }

            this.Invalidate();
        }

        /// <summary>
        /// Call after construction to override the defaults with one control's section of a skin
        /// file. The image is scaled to the size the control has before this call's new Width and
        /// Height are applied; the Stretch layout then fits it to the final size.
        /// </summary>
        public void LoadSettings(String skinXml, String ctrlName)
        {
            using (MPD2XmlReadWrite settings = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml))
            {
                String imgFile = (MPD2Utils.PathSkinImages + settings.GetValueAsString(ctrlName, "Image", ""));

                if (File.Exists(imgFile))
                {
                    // The old bitmap is disposed before it is replaced, because each load creates
                    // a new one.
                    if (this.BackgroundImage != null)
                    {
                        this.BackgroundImage.Dispose();
                    }

                    using (Image source = Bitmap.FromFile(imgFile))
                        this.BackgroundImage = new Bitmap(source, this.Size);
                }

                this.Size = new System.Drawing.Size(
                    settings.GetValueAsInt(ctrlName, "Width", 50),
                    settings.GetValueAsInt(ctrlName, "Height", 50));
                this.Location = new System.Drawing.Point(
                    settings.GetValueAsInt(ctrlName, "PosX", 50),
                    settings.GetValueAsInt(ctrlName, "PosY", 50));
                // Missing keys reset these to -1 or "-", so reloading with a section that lacks a
                // command clears that command.
                actionID = settings.GetValueAsInt(ctrlName, "ActionID", -1);
                action2ID = settings.GetValueAsInt(ctrlName, "Action2ID", -1);
                action3ID = settings.GetValueAsInt(ctrlName, "Action3ID", -1);
                MPwindowID = settings.GetValueAsInt(ctrlName, "MPWindowID", -1);
                MPD2windowID = settings.GetValueAsInt(ctrlName, "MPD2WindowID", -1);
                MPD2dialogID = settings.GetValueAsInt(ctrlName, "MPD2DialogID", -1);
                runProgram = settings.GetValueAsString(ctrlName, "RunProgram", "-");
                textColor1 = Color.FromName(settings.GetValueAsString(ctrlName, "TextColor1", "Silver"));
                textColor2 = Color.FromName(settings.GetValueAsString(ctrlName, "TextColor2", "Black"));

                // A label of "-" is stored as empty, and OnPaint draws nothing for an empty label.
                if (settings.GetValueAsString(ctrlName, "Label", "") == "-")
                {
                    label = "";
                }
                else
                {
                    label = settings.GetValueAsString(ctrlName, "Label", "");
                }
                // Defaulting to the current value means a missing key keeps the size loaded from
                // GlobalSettings.
                fontSize = settings.GetValueAsInt(ctrlName, "FontSize", this.fontSize);

                foreach (FontFamily f in FontFamily.Families)
                {
                    if (f.Name == settings.GetValueAsString(ctrlName, "Font", fontName))
                    {
                        fontName = f.Name;
                    }
                }

                this.Invalidate();
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// All configured targets fire in order: the three actions, the MP window, the MPD2 window,
        /// the dialog, then the program. Several can fire from one press.
        /// </summary>
        private void SendCommand()
        {
            if (actionID != -1)
            {
                MPD2Utils.SendAction(actionID);
            }

            if (action2ID != -1)
            {
                MPD2Utils.SendAction(action2ID);
            }

            if (action3ID != -1)
            {
                MPD2Utils.SendAction(action3ID);
            }

            if (MPwindowID != -1)
            {
                MPD2Utils.GoToMPWindow(MPwindowID);
            }

            if (MPD2windowID != -1)
            {
                if (MPD2windowID == -2)
                {
                    MPD2Utils.ShowPrevMPD2window();
                }
                else
                {
                    MPD2Utils.ShowMPD2window(MPD2windowID);
                }
            }

            if (MPD2dialogID != -1)
            {
                MPD2Utils.ShowMPD2dialog(MPD2dialogID);
            }

            if (runProgram != "-")
            {
                // Only a path to an existing file is started; any other value is ignored.
                if (File.Exists(runProgram))
                {
                    System.Diagnostics.Process.Start(runProgram);
                }
            }

            // The window timeout is reset on every press, whether or not any command was
            // configured.
            GUIBase.ResetWindowTimeout();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // No command is sent here; it waits for the animation to complete.
            AnimateButton();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (label != "")
            {
                Graphics g = e.Graphics;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                using (Font font = new Font(fontName, fontSize, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    // The label is centred using the measured string width, and the font size in
                    // pixels is used as the height. Example: Width 100, text width 40, Height 50,
                    // fontSize 10 gives X=30 and Y=20.
                    Rectangle rectangle = new Rectangle((this.Width - (int)e.Graphics.MeasureString(label, font).Width) / 2, (Height - fontSize) / 2, (int)e.Graphics.MeasureString(label, font).Width, fontSize);

                    // At 90 degrees the gradient runs downward, from textColor1 at the top to
                    // textColor2 at the bottom.
                    using (Brush b = new LinearGradientBrush(rectangle, textColor1, textColor2, 90f))
                    {
                        g.DrawString(label, font, b, rectangle.Location.X, rectangle.Location.Y);
                    }
                }
            }

            base.OnPaint(e);
        }
        #endregion

        #region Animation

        private void AnimateButton()
        {
            if (!IsAnimating)
            {
                IsAnimating = true;

                // Integer division rounds down, so Width 55 targets 55/10*9=45. Left moves right
                // by Width/10, so with Left 0 and Width 100 the target is Left 10, Width 90, which
                // keeps the right edge at 100.
                Transition t = new Transition(new TransitionType_ThrowAndCatch(200));
                t.add(this, "Width", this.Width / 10 * 9);
                t.add(this, "Height", this.Height / 10 * 9);
                t.add(this, "Left", this.Left + this.Width / 10);
                t.add(this, "Top", this.Top + this.Height / 10);
                // The handler clears IsAnimating and then sends the commands.
                t.TransitionCompletedEvent += new EventHandler<Transition.Args>(t_TransitionCompletedEvent);
                t.run();
            }
        }

        void t_TransitionCompletedEvent(object sender, Transition.Args e)
        {
            IsAnimating = false;
            SendCommand();
        }
        #endregion

        #region Utils

        /// <summary>
        /// Disposes the component container created in InitializeComponent, then lets Panel release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
        #endregion
    }
}
