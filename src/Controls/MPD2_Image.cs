/*
 * Draws a thumbnail picture inside a configurable area of the control, with an optional default
 * picture shown when no thumbnail is loaded and an optional overlay stretched over the whole
 * control on top. LoadSettings reads size, position, thumb area and the overlay and default files
 * from a skin XML, then GetImage picks the picture source for the active window. A source is
 * either a fixed file under the skin images folder or a property tag whose current value, with an
 * optional prefix and extension, builds the file path. Window activation re-runs GetImage and
 * changes of the tracked property re-run UpdateImage; both end in the ImageFilename setter, which
 * loads the file and repaints. GetImage reads the skin file name stored by LoadSettings.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using MediaPortal.Configuration;
using MediaPortal.GUI.Library;

namespace MPDisplay2.Controls
{
  public class MPD2_Image : UserControl
  {
    /// <summary>
    /// Stays invisible; its Location and Size only define the rectangle where OnPaint draws the
    /// thumbnail or default picture.
    /// </summary>
    private PictureBox ImageThumb;

    private Image ImgCover;
    private Image ImgImage;
    private Image ImgDefault;

    private string SkinFile;
    private string ImgProp;
    private string ImgPath;
    private string ImgExt;


    /// <summary>
    /// True only after the last ImageFilename value named an existing file; OnPaint uses it to
    /// choose ImgImage over ImgDefault.
    /// </summary>
    private bool HasImage = false;
    private bool HasCoverImage = false;
    private bool HasDefaultImage = false;

    /// <summary>
    /// When true, ImgProp is a property tag read in UpdateImage; when false, ImgProp is already a
    /// full file path.
    /// </summary>
    private bool IsMPimg = false;

    #region Basic Stuff
    /// <summary>
    /// The handlers are removed from the static managers here, because a static event holding them
    /// would keep this control reachable and still reacting after disposal.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      if (disposing)
      {
        GUIPropertyManager.OnPropertyChanged -= new GUIPropertyManager.OnPropertyChangedHandler(GUIPropertyManager_OnPropertyChanged);
        GUIWindowManager.OnActivateWindow -= new GUIWindowManager.WindowActivationHandler(GUIWindowManager_OnActivateWindow);
        if (ImgCover != null) ImgCover.Dispose();
        if (ImgDefault != null) ImgDefault.Dispose();
        if (ImgImage != null) ImgImage.Dispose();
      }
      base.Dispose( disposing );
    }

    private System.ComponentModel.IContainer components = null;
    private void InitializeComponent()
    {
      this.ImageThumb = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.ImageThumb)).BeginInit();
      this.SuspendLayout();
      //
      // ImageThumb
      //
      this.ImageThumb.BackColor = System.Drawing.Color.Transparent;
      this.ImageThumb.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.ImageThumb.Location = new System.Drawing.Point(0, 0);
      this.ImageThumb.Name = "ImageThumb";
      this.ImageThumb.Size = new System.Drawing.Size(152, 152);
      this.ImageThumb.TabIndex = 0;
      this.ImageThumb.TabStop = false;
      this.ImageThumb.Visible = false;
      //
      // MPD2_Image
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.ImageThumb);
      this.Name = "CoveredImage";
      ((System.ComponentModel.ISupportInitialize)(this.ImageThumb)).EndInit();
      this.ResumeLayout(false);

    }

    public MPD2_Image()
    {
      InitializeComponent();

      // SupportsTransparentBackColor must be set before BackColor is made Transparent below,
      // otherwise WinForms rejects that value.
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      this.SetStyle(ControlStyles.ResizeRedraw, true);
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.DoubleBuffered = true;

      this.BackColor = System.Drawing.Color.Transparent;

      this.UpdateStyles();

      GUIPropertyManager.OnPropertyChanged += new GUIPropertyManager.OnPropertyChangedHandler(GUIPropertyManager_OnPropertyChanged);
      GUIWindowManager.OnActivateWindow += new GUIWindowManager.WindowActivationHandler(GUIWindowManager_OnActivateWindow);
    }
    #endregion

    #region Load Settings
    public void LoadSettings(string skinXml, string ctrlName)
    {
      this.SkinFile = skinXml;

      using (MPD2XmlReadWrite xmlSetting = new MPD2XmlReadWrite(MPDisplay2.MPDisplay2GUI.MPD2Utils.PathSkin + skinXml))
      {
        // An empty entry leaves just the images folder path, which File.Exists reports as false
        // for a directory, so no picture is loaded.
        String filenameCover = MPDisplay2.MPDisplay2GUI.MPD2Utils.PathSkinImages + xmlSetting.GetValueAsString(ctrlName, "OverlayImage", "");
        String filenameDefault = MPDisplay2.MPDisplay2GUI.MPD2Utils.PathSkinImages + xmlSetting.GetValueAsString(ctrlName, "ImageDefault", "");

        if (System.IO.File.Exists(filenameDefault))
        {
          this.HasDefaultImage = true;
          ImgDefault = Image.FromFile(filenameDefault);
        }

        if (System.IO.File.Exists(filenameCover))
        {
          this.HasCoverImage = true;
          ImgCover = Image.FromFile(filenameCover);
        }
        // Missing entries fall back to 50, e.g. a bare section gives a 50x50 control at (50,50).
        this.Size = new Size(xmlSetting.GetValueAsInt(ctrlName, "Width", 50), xmlSetting.GetValueAsInt(ctrlName, "Height", 50));
        this.Location = new Point(xmlSetting.GetValueAsInt(ctrlName, "PosX", 50), xmlSetting.GetValueAsInt(ctrlName, "PosY", 50));

        this.ImageThumb.Location = new Point(xmlSetting.GetValueAsInt(ctrlName, "ThumbOffsetX", 0),
                                         xmlSetting.GetValueAsInt(ctrlName, "ThumbOffsetY", 0));
        // Size is set above first so the thumb area defaults to the full control when ThumbWidth
        // or ThumbHeight is absent.
        this.ImageThumb.Size = new Size(xmlSetting.GetValueAsInt(ctrlName, "ThumbWidth", this.Size.Width),
                                        xmlSetting.GetValueAsInt(ctrlName, "ThumbHeight", this.Size.Height));

        // Loads the picture for the window active now, before any activation event arrives.
        this.GetImage();
        this.Invalidate();
      }
    }
    #endregion

    #region Update Thumb image
    /// <summary>
    /// For a property source the path is prefix + value + extension, e.g. prefix "P/", value "x",
    /// extension ".png" gives "P/x.png".
    /// </summary>
    private void UpdateImage()
    {
      if (IsMPimg)
      {
        ImageFilename = ImgPath + GUIPropertyManager.GetProperty(ImgProp) + ImgExt;
      }
      else
      {
        ImageFilename = ImgProp;
      }
    }

    private void GetImage()
    {
      // E.g. active window 25 gives the key "Image-WinID-25".
      String winValue = "Image-WinID-" + GUIWindowManager.ActiveWindow.ToString();

      using (MPD2XmlReadWrite xmlSetting = new MPD2XmlReadWrite(MPDisplay2.MPDisplay2GUI.MPD2Utils.PathSkin + this.SkinFile))
      {
        // A per-window entry wins over "Image-WinID-Global"; if neither exists, all fields stay as
        // they were and the previous picture remains.
        if (xmlSetting.GetValueAsString(this.Name, winValue, "") != "")
        {
          // A leading "#" means the whole entry is the property tag, with no prefix or extension.
          if (xmlSetting.GetValueAsString(this.Name, winValue, "").StartsWith("#"))
          {
            IsMPimg = true;
            ImgProp = xmlSetting.GetValueAsString(this.Name, winValue, "");
            ImgPath = "";
            ImgExt = "";
            UpdateImage();
          }
          else if (xmlSetting.GetValueAsString(this.Name, winValue, "").Contains("#") && xmlSetting.GetValueAsString(this.Name, winValue, "").Contains("+"))
          {
            IsMPimg = true;
            // "logos/+#tag+.png" splits into prefix "logos/" under the images folder, tag "#tag"
            // and extension ".png"; with only two parts the extension stays empty.
            string[] tmpSplit = xmlSetting.GetValueAsString(this.Name, winValue, "").Split('+');

            ImgPath = MPDisplay2.MPDisplay2GUI.MPD2Utils.PathSkinImages + tmpSplit[0];
            ImgProp = tmpSplit[1];

            ImgExt = "";
            if (tmpSplit.Length >= 3)
            {
              ImgExt = tmpSplit[2];
            }

            UpdateImage();
          }
          else
          {
            // Any other value is a file name relative to the skin images folder.
            IsMPimg = false;
            ImgProp = MPDisplay2.MPDisplay2GUI.MPD2Utils.PathSkinImages + xmlSetting.GetValueAsString(this.Name, winValue, "");
            ImgPath = "";
            ImgExt = "";
            UpdateImage();
          }
        }
        else if (xmlSetting.GetValueAsString(this.Name, "Image-WinID-Global", "") != "")
        {
          // Same three forms as the per-window entry above.
          if (xmlSetting.GetValueAsString(this.Name, "Image-WinID-Global", "").StartsWith("#"))
          {
            IsMPimg = true;
            ImgProp = xmlSetting.GetValueAsString(this.Name, "Image-WinID-Global", "");
            ImgPath = "";
            ImgExt = "";
            UpdateImage();
          }
          else if (xmlSetting.GetValueAsString(this.Name, "Image-WinID-Global", "").Contains("#") && xmlSetting.GetValueAsString(this.Name, "Image-WinID-Global", "").Contains("+"))
          {
            IsMPimg = true;
            string[] tmpSplit = xmlSetting.GetValueAsString(this.Name, "Image-WinID-Global", "").Split('+');

            ImgPath = MPDisplay2.MPDisplay2GUI.MPD2Utils.PathSkinImages + tmpSplit[0];
            ImgProp = tmpSplit[1];

            ImgExt = "";
            if (tmpSplit.Length >= 3)
            {
              ImgExt = tmpSplit[2];
            }

            UpdateImage();
          }
          else
          {
            IsMPimg = false;
            ImgProp = MPDisplay2.MPDisplay2GUI.MPD2Utils.PathSkinImages + xmlSetting.GetValueAsString(this.Name, "Image-WinID-Global", "");
            ImgPath = "";
            ImgExt = "";
            UpdateImage();
          }
        }
      }
    }

    #endregion

    protected override void OnPaint( PaintEventArgs e )
    {
      base.OnPaint( e );

      // Thumb area first, then the overlay over the whole client area, so the overlay is always
      // drawn on top of whichever picture is shown.
      if (this.HasDefaultImage && !this.HasImage)
      {
        e.Graphics.DrawImage(this.ImgDefault, new Rectangle(ImageThumb.Location, ImageThumb.Size));
      }

      if (this.HasImage)
      {
        e.Graphics.DrawImage(this.ImgImage, new Rectangle(ImageThumb.Location, ImageThumb.Size));
      }

      if (this.HasCoverImage)
      {
        e.Graphics.DrawImage(this.ImgCover, this.ClientRectangle);
      }
    }

    /// <summary>
    /// Write-only: a missing file only clears HasImage, so the previous ImgImage object is kept
    /// until the next successful load or Dispose.
    /// </summary>
    public string ImageFilename
    {
      set
      {
        if (System.IO.File.Exists(value))
        {
          // The previous picture is captured so it is released through DisposeOnUIThread after the
          // field already points at the new one, rather than disposed directly here.
          Image oldImage = this.ImgImage;
          HasImage = true;
          this.ImgImage = Image.FromFile(value);
          // Property changes set a new picture on the host's threads.
          MPDisplay2.MPDisplay2GUI.MPD2Utils.DisposeOnUIThread(this, oldImage);
        }
        else
        {
          this.HasImage = false;
        }
        this.Invalidate();
      }
    }

    #region Art Managing & Image Loading
    /// <summary>
    /// Re-reads the skin XML on every activation, since the source may differ per window.
    /// </summary>
    private void GUIWindowManager_OnActivateWindow(int windowId)
    {
      this.GetImage();
    }

    private void GUIPropertyManager_OnPropertyChanged(string tag, string tagValue)
    {
      if (IsMPimg)
      {
        // The tag must equal ImgProp exactly, including its leading "#", so a prefixed source
        // still reacts to its own tag.
        if (tag.Equals(ImgProp))
        {
          UpdateImage();
        }
      }
    }
    #endregion
  }
}
