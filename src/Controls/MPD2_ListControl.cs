/*
 * Mirrors what the active MediaPortal window is showing into rows that the control paints itself,
 * and feeds mouse selections back into MediaPortal. LoadSettings reads geometry, font, colours and
 * textures from the skin XML, captures the background and starts a 250 ms timer. Each tick
 * marshals UpdateList onto the UI thread. UpdateList checks the active window and rebuilds Items
 * from a facade list, a button group or the home menu, setting the focus flag for that source.
 * GUIPropertyManager change events then move the highlighted row to match MediaPortal. A mouse
 * press selects a row and pushes that choice back, and a second press without a drag activates it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using MediaPortal.GUI.Library;
using MediaPortal.Configuration;
using System.IO;
using System.Drawing.Imaging;
using System.Threading;
using MPDisplay2.MPDisplay2GUI;
using Action = MediaPortal.GUI.Library.Action;

namespace MPDisplay2.Controls
{
  public partial class MPD2_ListControl : Control
  {
    /// <summary>
    /// When true, the MaxHeight setter copies each new tallest measured text height into
    /// ItemHeight, so rows grow to fit the font.
    /// </summary>
    private bool AutoHeight = true;
    private bool backgroundStretch = true;
    /// <summary>
    /// Counts mouse presses since the last drag. SelectFocusedItemInMediaPortal acts when it
    /// reaches 2 and resets it, and OnMouseMove resets it whenever the pointer moves more than 15
    /// px.
    /// </summary>
    private int Clicks = 0;
    /// <summary>
    /// Button group whose labels currently fill Items; LoadButtonGroupItems compares it with
    /// NewButtonGroup so an unchanged group is not rebuilt every tick.
    /// </summary>
    private GUIGroup CurrentButtonGroup = null;
    /// <summary>
    /// Refreshed from GUIWindowManager.ActiveWindowEx on each UpdateList pass; the window scans and
    /// change checks all read this id.
    /// </summary>
    private int CurrentMPWindowId = -1;
    private string DefaultCover;
    private string DefaultFolder;
    /// <summary>
    /// Assigned as a side effect of isListWindow; the other methods use whatever facade the last
    /// scan found.
    /// </summary>
    private GUIFacadeControl Facade;
    /// <summary>
    /// Backing field for FocusedItem, whose getter drops it once the item has left Items.
    /// </summary>
    private MPD2ListItem focusedItem = null;
    private int gradientAngle = 90;
    private System.Drawing.Image focus;
    /// <summary>
    /// Assigned as a side effect of isMenuWindow.
    /// </summary>
    private GUIMenuControl HomeMenu;
    /// <summary>
    /// The three flags name the source that filled Items. Each loader sets its own flag and clears
    /// the other two, and the property handler and click handling branch on them.
    /// </summary>
    private bool isButtonGroupFocused = false;
    private bool isFacadeFocused = false;
    private bool isMenuFocused = false;
    /// <summary>
    /// True only between press and release; drag scrolling in OnMouseMove requires it.
    /// </summary>
    private bool isMouseDown = false;
    /// <summary>
    /// Row last marked Selected, so its flag can be cleared before another is marked; it is checked
    /// against Count because Items may have been rebuilt shorter.
    /// </summary>
    private int LastSelectionIndex = 0;
    private string lastselecteditem;
    /// <summary>
    /// Together with firstItemPath, a fingerprint of the last facade contents loaded.
    /// LoadListContent skips the rebuild while the first path and the last item object both match.
    /// </summary>
    private GUIListItem lastListItem = null;
    private string firstItemPath;
    private ItemCollection m_Items;
    private int m_nItemHeight = 18;
    /// <summary>
    /// Only ever increases; see the MaxHeight setter.
    /// </summary>
    private int maxHeight = 0;
    /// <summary>
    /// Window id the home menu was last loaded for. It is reset to -1 to force a reload on the next
    /// menu visit.
    /// </summary>
    private int menuWindowId = -1;
    private int MouseY;
    /// <summary>
    /// Candidate group found by isButtonMenu; LoadButtonGroupItems adopts it as CurrentButtonGroup.
    /// </summary>
    private GUIGroup NewButtonGroup = null;
    private System.Drawing.Image nofocus;
    /// <summary>
    /// Index in Items of the row drawn at the top. RecalcScroll, the selection methods and drag
    /// scrolling keep it in range.
    /// </summary>
    public int FirstVisibleIndex = 0;
        private Color selectedTextColor1 = Color.Blue;
    private Color selectedTextColor2 = Color.Blue;

    /// <summary>
    /// Polling timer; null while stopped, which StartThread and StopThread rely on.
    /// </summary>
    private System.Threading.Timer timer = null;

    private ContentAlignment textAlign = ContentAlignment.MiddleLeft;
    /// <summary>
    /// Alpha applied to all four text colours in LoadSettings, capped at 255 there.
    /// </summary>
    private int textAlpha = 150;
    private Color textColor1 = Color.Red;

    private Color textColor2 = Color.Red;
    // Each item is a row

    public MPD2_ListControl()
    {
      // The collection is given this control as its owner.
      m_Items = new ItemCollection(this);

      // UserPaint, Opaque and AllPaintingInWmPaint mean the system erases nothing, so OnPaint must
      // cover the whole area; double buffering avoids flicker and ResizeRedraw repaints on every
      // size change.
      SetStyle(ControlStyles.UserPaint |
               ControlStyles.Opaque |
               ControlStyles.ResizeRedraw |
               ControlStyles.UserMouse |
               ControlStyles.AllPaintingInWmPaint |
               ControlStyles.OptimizedDoubleBuffer, true);
      // Property changes in MediaPortal drive the row selection through
      // GUIPropertyManager_OnPropertyChanged.
      GUIPropertyManager.OnPropertyChanged += new GUIPropertyManager.OnPropertyChangedHandler(GUIPropertyManager_OnPropertyChanged);
    }

    /// <summary>
    /// Pushes the row chosen with the mouse back into MediaPortal. Only the branch for the current
    /// source runs, and for the facade and menu the second press also performs the action.
    /// </summary>
    private void SelectFocusedItemInMediaPortal()
    {
      if (isFacadeFocused)
      {
        // The first facade item whose label matches wins, so with duplicate labels the earliest
        // one is selected.
        foreach (GUIListItem item in Facade.ListLayout.ListItems)
        {
          string str = "";
          // Folder rows were stored wrapped in brackets by LoadListContent, so the first and last
          // characters are stripped. For example, "[Music]" compares as "Music". The facade item's
          // IsFolder picks the form being compared.
          if (item.IsFolder)
          {
            str = FocusedItem.Text.Substring(1, FocusedItem.Text.Length - 2);
          }
          else
          {
            str = FocusedItem.Text;
          }

          if (item.Label == str)
          {
            // To handle compact layout
            Facade.Focus = true;
            // Selects by the item's position in ListItems; Facade.Focus is set first so the
            // selection lands in the focused layout.
            GUIControl.SelectItemControl(GUIWindowManager.ActiveWindowEx, Facade.GetID,
                                         Facade.ListLayout.ListItems.IndexOf(item));

            // A second press without an intervening drag sends the select action and resets the
            // count, so a third press starts over.
            if (Clicks == 2)
            {
                MPD2Utils.SendAction(Action.ActionType.ACTION_SELECT_ITEM);
              Clicks = 0;
            }
            break;
          }
        }
      }
      else if (isButtonGroupFocused)
      {
        // For button groups the second press activates whatever button is focused. A first press
        // moves focus to the visible button whose label matches and removes it from every other
        // listed button type.
        if (Clicks == 2)
        {
            MPD2Utils.SendAction(Action.ActionType.ACTION_SELECT_ITEM);
          Clicks = 0;
        }
        else
        {
          foreach (GUIControl childControl in CurrentButtonGroup.Children)
          {
            // Exact type comparisons, so only these six button classes take part, the same set
            // LoadButtonGroupItems lists.
            if (childControl.GetType() == typeof(GUIButtonControl))
            {
              GUIButtonControl currButton = childControl as GUIButtonControl;
              if (currButton.Label == FocusedItem.Text && currButton.IsVisible)
              {
                currButton.Focus = true;
              }
              else
              {
                currButton.Focus = false;
              }
              continue;
            }

            if (childControl.GetType() == typeof(GUISortButtonControl))
            {
              GUISortButtonControl currButton = childControl as GUISortButtonControl;
              if (currButton.Label == FocusedItem.Text && currButton.IsVisible)
              {
                currButton.Focus = true;
              }
              else
              {
                currButton.Focus = false;
              }
              continue;
            }

            if (childControl.GetType() == typeof(GUIToggleButtonControl))
            {
              GUIToggleButtonControl currButton = childControl as GUIToggleButtonControl;
              if (currButton.Label == FocusedItem.Text && currButton.IsVisible)
              {
                currButton.Focus = true;
              }
              else
              {
                currButton.Focus = false;
              }
              continue;
            }

            if (childControl.GetType() == typeof(GUICheckButton))
            {
              GUICheckButton currButton = childControl as GUICheckButton;
              if (currButton.Label == FocusedItem.Text && currButton.IsVisible)
              {
                currButton.Focus = true;
              }
              else
              {
                currButton.Focus = false;
              }
              continue;
            }

            if (childControl.GetType() == typeof(GUISelectButtonControl))
            {
              GUISelectButtonControl currButton = childControl as GUISelectButtonControl;
              if (currButton.Label == FocusedItem.Text && currButton.IsVisible)
              {
                currButton.Focus = true;
              }
              else
              {
                currButton.Focus = false;
              }
              continue;
            }

            if (childControl.GetType() == typeof(GUIUpDownButton))
            {
              GUIUpDownButton currButton = childControl as GUIUpDownButton;
              if (currButton.Label == FocusedItem.Text && currButton.IsVisible)
              {
                currButton.Focus = true;
              }
              else
              {
                currButton.Focus = false;
              }
              continue;
            }
          }
        }
      }
      else if (isMenuWindow())
      {
        // On the home menu only the second press does anything; it opens the plugin window of the
        // button whose text matches.
        foreach (MenuButtonInfo menuItem in HomeMenu.ButtonInfos)
        {
          if (menuItem.Text == FocusedItem.Text)
          {
            if (Clicks == 2)
            {
              MPD2Utils.GoToMPWindow(menuItem.PluginID);
              Clicks = 0;
            }
            break;
          }
        }
      }
    }

    /// <summary>
    /// Paints one row. The focus or nofocus texture is stretched to the inner client width and row
    /// height, then the text and thumbnail go on top across the full control width.
    /// </summary>
    public void DrawItem(Graphics graphicsRow, Rectangle rectRow, MPD2ListItem item, int nItemIndex)
    {
      if (item.Selected)
      {
        if (focus != null) graphicsRow.DrawImage(focus, ItemInnerClientRect.X, rectRow.Y, ItemInnerClientRect.Width, rectRow.Height);
      }
      else
      {
        if (nofocus != null) graphicsRow.DrawImage(nofocus, ItemInnerClientRect.X, rectRow.Y, ItemInnerClientRect.Width, rectRow.Height);
      }

      // Draw the Cell text
      Rectangle rectCell = new Rectangle(0, rectRow.Y, Width, rectRow.Height);

      // Both colour pairs are passed; DrawItemText picks the selected pair itself from bSelected.
      DrawItemText(graphicsRow, rectCell, item.Text, item.ThumbImage, textAlign, textColor1, textColor2, item.Selected);
    }

    /// <summary>
    /// The thumbnail is a square inset 4 px from the left and 2 px from the top, with side row
    /// height minus 4, and the text starts 2 px to its right. For a 24 px row at X 0, the thumbnail
    /// sits at (4, Y+2) and is 20x20, and the text starts at X 26.
    /// </summary>
    public void DrawItemText(Graphics graphicsCell, Rectangle rectCell, string strCellText, System.Drawing.Image thumb,
                             ContentAlignment alignment, Color textColor1, Color textColor2, bool bSelected)
    {
      StringFormat strFormat = new StringFormat();
      Rectangle drawRectangle;

      strFormat.Alignment = ItemCollection.ConvertContentAlignmentToHorizontalStringAlignment(alignment);
      strFormat.LineAlignment = ItemCollection.ConvertContentAlignmentToVerticalStringAlignment(alignment);
      strFormat.FormatFlags = StringFormatFlags.NoWrap;

      // Measures the text only to feed MaxHeight.
      SizeF size = graphicsCell.MeasureString(strCellText, Font, new Point(ItemPaddingSize, ItemPaddingSize), strFormat);

      // Measured height plus padding on both sides. A 15.6 px measure gives 15 + 4 = 19, and since
      // the setter only accepts larger values, row height never shrinks back.
      MaxHeight = (int)size.Height + ItemPaddingSize * 2;

      if (bSelected)
      {
        // The gradient spans the whole cell, and gradientAngle sets its direction.
        using (LinearGradientBrush brush = new LinearGradientBrush(rectCell, selectedTextColor1, selectedTextColor2, gradientAngle))
        {
          drawRectangle = new Rectangle(rectCell.X + 4, rectCell.Y + 2, rectCell.Height - 4, rectCell.Height - 4);
          Rectangle textRectangle = new Rectangle(drawRectangle.Right + 2, rectCell.Y, rectCell.Width, rectCell.Height);
          graphicsCell.DrawString(strCellText, Font, brush, textRectangle, strFormat);
          if (thumb != null)
          {
            graphicsCell.DrawImage(thumb, drawRectangle);
          }
        }
      }
      else
      {
        using (LinearGradientBrush brush = new LinearGradientBrush(rectCell, textColor1, textColor2, gradientAngle))
        {
          drawRectangle = new Rectangle(rectCell.X + 4, rectCell.Y + 2, rectCell.Height - 4, rectCell.Height - 4);
          Rectangle textRect = new Rectangle(drawRectangle.Right + 2, rectCell.Y, rectCell.Width, rectCell.Height);
          graphicsCell.DrawString(strCellText, Font, brush, textRect, strFormat);
          if (thumb != null)
          {
            graphicsCell.DrawImage(thumb, drawRectangle);
          }
        }
      }
      // Disposed by hand here rather than by a using block; both branches above fall through to
      // this line.
      strFormat.Dispose();
    }

    /// <summary>
    /// Paints the background copy, then the visible rows from FirstVisibleIndex down.
    /// </summary>
    public void DrawRows(Graphics graphicsRows)
    {
      if (BackgroundImage != null && backgroundStretch)
      {
        graphicsRows.DrawImageUnscaled(BackgroundImage, ItemInnerClientRect.X, ItemInnerClientRect.Y, ItemInnerClientRect.Width,
                                       ItemInnerClientRect.Height);
      }

      // Rows are drawn from the first visible one downward.
      int nItem = FirstVisibleIndex;
      Rectangle rectRow = ItemRect;
      rectRow.Height = ItemHeight;

      // One extra row is drawn so a partly visible last row is filled in. The OnPaint clip cuts it
      // off at the edge. With an inner height of 100 and ItemHeight 24, VisibleRowsCount is 4 and
      // up to 5 rows are drawn; the Count test stops short lists early.
      for (int i = 0; i < VisibleRowsCount + 1 && i + nItem < Items.Count; i++)
      {
        DrawItem(graphicsRows, rectRow, Items[i + nItem], i + nItem);
        rectRow.Y += ItemHeight;
      }
    }

    /// <summary>
    /// Fakes transparency for the opaque control. The parent is rendered to a bitmap, and the part
    /// under this control is copied out by drawing it shifted by -Left and -Top. The caller owns
    /// the returned bitmap, and the result is null when there is no parent.
    /// </summary>
    public Image GetBackgroundImage()
    {
      if (Parent != null)
      {
        Bitmap bmParent = new Bitmap(Parent.Width, Parent.Height, PixelFormat.Format32bppArgb);
        Parent.DrawToBitmap(bmParent, Parent.ClientRectangle);
        Bitmap bmResult = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
        Graphics graphics = Graphics.FromImage(bmResult);
        graphics.DrawImageUnscaled(bmParent, new Point(-Left, -Top));
        bmParent.Dispose();
        graphics.Dispose();
        return bmResult;
      }
      return null;
    }

    /// <summary>
    /// Only the branch for the current source reacts. "#selecteditem" takes the index from the
    /// facade instead of tagValue. "#TVSeries.Title" and "#highlightedbutton" are matched against
    /// row text.
    /// </summary>
    private void GUIPropertyManager_OnPropertyChanged(string tag, string tagValue)
    {
      if (isFacadeFocused)
      {
        if (Count > 0 && Facade != null)
        {
          if (tag.Equals("#selecteditem"))
          {
            SelectItemIndex(Facade.SelectedListItemIndex);
          }

          if (tag.Equals("#TVSeries.Title"))
          {
            SelectItemText(tagValue);
          }
        }
      }
      else if (isButtonGroupFocused)
      {
        if (tag.Equals("#highlightedbutton") && Count > 0 && CurrentButtonGroup != null)
        {
          SelectItemText(tagValue);
        }
      }
      else if (isMenuFocused)
      {
        if (tag.Equals("#highlightedbutton") && Count > 0 && HomeMenu != null)
        {
          SelectItemText(tagValue);
        }
      }
    }

    /// <summary>
    /// Maps a control-relative point to an item and the offset within that row. With ItemHeight 24
    /// and FirstVisibleIndex 10, y 50 gives item 50/24 + 10 = 12 and ItemY 50 % 24 = 2. A point
    /// outside the inner rect yields item 0.
    /// </summary>
    public void InterpretCoords(int ScreenX, int ScreenY, out int ItemX, out int ItemY, out int nItem)
    {
      nItem = 0;
      ItemY = 0;

      ItemX = ScreenX;

      if (ScreenY >= ItemInnerClientRect.Y && ScreenY < ItemInnerClientRect.Bottom)
      {
        nItem = (ScreenY - ItemInnerClientRect.Y) / ItemHeight + FirstVisibleIndex;
        ItemY = (ScreenY - ItemInnerClientRect.Y) % ItemHeight;
      }
    }

    /// <summary>
    /// Looks for a button group in the active window. It checks direct GUIGroup children that hold
    /// a GUIButtonControl, and GUIActionGroup children three group levels deep. After each
    /// top-level child, a candidate with children is stored in NewButtonGroup and true is returned.
    /// </summary>
    private bool isButtonMenu()
    {
      GUIGroup group = null;
      foreach (GUIControl child in GUIWindowManager.GetWindow(CurrentMPWindowId).Children)
      {
        if (child.GetType() == typeof(GUIGroup))
        {
          GUIGroup group2 = child as GUIGroup;
          foreach (GUIControl control in group2.Children)
          {
            if (control.GetType() == typeof(GUIButtonControl))
            {
              group = group2;
              break;
            }
          }
        }

        if (child.GetType() == typeof(GUIActionGroup))
        {
          GUIActionGroup actgroup = child as GUIActionGroup;
          foreach (GUIControl control in actgroup.Children)
          {
            if (control.GetType() == typeof(GUIGroup))
            {
              GUIGroup group2 = control as GUIGroup;
              foreach (GUIControl control2 in group2.Children)
              {
                if (control2.GetType() == typeof(GUIGroup))
                {
                  GUIGroup group3 = control2 as GUIGroup;
                  foreach (GUIControl control3 in group3.Children)
                  {
                    if (control3.GetType() == typeof(GUIGroup))
                    {
                      group = control3 as GUIGroup;
                      break;
                    }
                  }
                }
              }
            }
          }
        }
        if (group != null && group.Count > 0)
        {
          NewButtonGroup = group;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// True when the item's index falls within the rows fully shown, [FirstVisibleIndex,
    /// FirstVisibleIndex + VisibleRowsCount).
    /// </summary>
    public bool IsItemVisible(MPD2ListItem item)
    {
      int nItem = Items.FindItemIndex(item);
      return (nItem >= FirstVisibleIndex && nItem < FirstVisibleIndex + VisibleRowsCount);
    }

    /// <summary>
    /// Finds a facade at the top level or one group deep in the active window, and stores it in
    /// Facade as a side effect.
    /// </summary>
    public bool isListWindow()
    {
      foreach (GUIControl control in GUIWindowManager.GetWindow(CurrentMPWindowId).Children)
      {
        if (control.GetType() == typeof(GUIGroup))
        {
          GUIGroup group = control as GUIGroup;
          foreach (GUIControl control2 in group.Children)
          {
            if (control2.GetType() == typeof(GUIFacadeControl))
            {
              GUIFacadeControl fac = control2 as GUIFacadeControl;
              if (Facade != fac)
              {
                Facade = fac;
              }
              return true;
            }
          }
        }
        if (control.GetType() == typeof(GUIFacadeControl))
        {
          GUIFacadeControl fac = control as GUIFacadeControl;
          if (Facade != fac)
          {
            Facade = fac;
          }
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Also records the found menu in HomeMenu, which LoadMenuItems and the click handling read.
    /// </summary>
    public bool isMenuWindow()
    {
      foreach (GUIControl control in GUIWindowManager.GetWindow(CurrentMPWindowId).Children)
      {
        if (control.GetType() == typeof(GUIMenuControl))
        {
          HomeMenu = control as GUIMenuControl;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Rebuilds Items from the button group only when a different group has been found. Only
    /// enabled, visible buttons of the six recognised types are listed, in child order, with no
    /// thumbnail.
    /// </summary>
    public void LoadButtonGroupItems()
    {
      if (NewButtonGroup != null && CurrentButtonGroup != NewButtonGroup)
      {
        CurrentButtonGroup = NewButtonGroup;
        Items.Clear();
        foreach (GUIControl childControl in NewButtonGroup.Children)
        {
          if (childControl.GetType() == typeof(GUIButtonControl))
          {
            GUIButtonControl currButton = childControl as GUIButtonControl;
            if (currButton.IsEnabled && currButton.IsVisible)
            {
              Items.Add(currButton.Label, "");
            }
          }

          if (childControl.GetType() == typeof(GUISortButtonControl))
          {
            GUISortButtonControl currButton = childControl as GUISortButtonControl;
            if (currButton.IsEnabled && currButton.IsVisible)
            {
              Items.Add(currButton.Label, "");
            }
          }

          if (childControl.GetType() == typeof(GUIToggleButtonControl))
          {
            GUIToggleButtonControl currButton = childControl as GUIToggleButtonControl;
            if (currButton.IsEnabled && currButton.IsVisible)
            {
              Items.Add(currButton.Label, "");
            }
          }

          if (childControl.GetType() == typeof(GUICheckButton))
          {
            GUICheckButton currButton = childControl as GUICheckButton;
            if (currButton.IsEnabled && currButton.IsVisible)
            {
              Items.Add(currButton.Label, "");
            }
          }

          if (childControl.GetType() == typeof(GUISelectButtonControl))
          {
            GUISelectButtonControl currButton = childControl as GUISelectButtonControl;
            if (currButton.IsEnabled && currButton.IsVisible)
            {
              Items.Add(currButton.Label, "");
            }
          }

          if (childControl.GetType() == typeof(GUIUpDownButton))
          {
            GUIUpDownButton currButton = childControl as GUIUpDownButton;
            if (currButton.IsEnabled && currButton.IsVisible)
            {
              Items.Add(currButton.Label, "");
            }
          }
        }

        isButtonGroupFocused = true;
        isFacadeFocused = false;
        isMenuFocused = false;
        Invalidate();
        // Clamps scrolling for the new length. The current "#highlightedbutton" value is then
        // replayed so the matching row is marked at once, without waiting for the next change
        // event.
        RecalcScroll();
        GUIPropertyManager_OnPropertyChanged("#highlightedbutton", GUIPropertyManager.GetProperty("#highlightedbutton"));
      }
    }

    private void LoadListContent()
    {
      // The first and last facade items form the change fingerprint. The last item is compared by
      // reference, so the same object at the end counts as unchanged.
      GUIListItem pCurrentlistitem = GUIControl.GetListItem(CurrentMPWindowId, Facade.GetID, 0);
      GUIListItem pLastlistitem = GUIControl.GetListItem(CurrentMPWindowId, Facade.GetID, Facade.Count - 1);

      if (Facade == null || pCurrentlistitem == null ||
          (pCurrentlistitem.Path == firstItemPath && Count > 0 && pLastlistitem == lastListItem))
      {
        // not chanced
        return;
      }
      Items.Clear();

      // The fingerprint is stored before the rebuild, so the next tick skips it unless the facade
      // changes.
      firstItemPath = GUIControl.GetListItem(CurrentMPWindowId, Facade.GetID, 0).Path;
      lastListItem = GUIControl.GetListItem(CurrentMPWindowId, Facade.GetID, Facade.Count - 1);

      // Items are listed in facade order. Folders get brackets and their own art or DefaultFolder,
      // and files get their thumbnail or DefaultCover.
      foreach (GUIListItem item in Facade.ListLayout.ListItems)
      {
        if (item.IsFolder)
        {
          if (item.HasThumbnail)
          {
            // Folders are shown with square brackets; SelectFocusedItemInMediaPortal strips the first
            // and last character again before matching the facade label, so both places must agree on
            // this wrapping.
            Items.Add("[" + item.Label + "]", item.ThumbnailImage);
          }
          else if (!item.HasThumbnail)
          {
            Items.Add("[" + item.Label + "]", DefaultFolder);
          }
        }
        else
        {
          if (item.HasThumbnail)
          {
            Items.Add(item.Label, item.ThumbnailImage);
          }
          else if (!item.HasThumbnail && item.Label != "")
          {
            Items.Add(item.Label, DefaultCover);
          }
          else
          {
            // Files with neither thumbnail nor label fall back to their TVTag's string form.
            Items.Add(item.TVTag.ToString(), DefaultCover);
          }
        }
      }

      isMenuFocused = false;
      isButtonGroupFocused = false;
      isFacadeFocused = true;

      Invalidate();
      RecalcScroll();
      // Both properties are replayed so the current selection is restored on the new rows straight
      // away.
      GUIPropertyManager_OnPropertyChanged("#selecteditem", GUIPropertyManager.GetProperty("#selecteditem"));

      GUIPropertyManager_OnPropertyChanged("#highlightedbutton", GUIPropertyManager.GetProperty("#highlightedbutton"));
    }

    /// <summary>
    /// Loads the home menu's button texts as rows, once per window visit.
    /// </summary>
    public void LoadMenuItems()
    {
      // menuWindowId holds the window id the menu was loaded for; resetting it to -1 elsewhere
      // forces a reload on the next visit.
      if (menuWindowId != CurrentMPWindowId)
      {
        Items.Clear();
        menuWindowId = CurrentMPWindowId;
        foreach (MenuButtonInfo menuItem in HomeMenu.ButtonInfos)
        {
          Items.Add(menuItem.Text, "");
        }

        isMenuFocused = true;
        isButtonGroupFocused = false;
        isFacadeFocused = false;

        Invalidate();
        RecalcScroll();
      }
    }

    /// <summary>
    /// Reads every setting for ctrlName from the skin XML, falling back to the defaults given, and
    /// finally starts polling.
    /// </summary>
    public void LoadSettings(string skinXml, string ctrlName)
    {
      using (MPD2XmlReadWrite skinReadWrite = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml))
      {
        Size = new Size(skinReadWrite.GetValueAsInt(ctrlName, "Width", 50), skinReadWrite.GetValueAsInt(ctrlName, "Height", 50));
        Location = new Point(skinReadWrite.GetValueAsInt(ctrlName, "PosX", 50), skinReadWrite.GetValueAsInt(ctrlName, "PosY", 50));

        gradientAngle = skinReadWrite.GetValueAsInt(ctrlName, "GradientAngle(0-360)", gradientAngle);

        int fontSize = skinReadWrite.GetValueAsInt(ctrlName, "FontSize", 12);
        string fontname = skinReadWrite.GetValueAsString(ctrlName, "Font", "Microsoft Sans Serif");
        // The font is replaced only when an installed family has exactly this name; otherwise the
        // control keeps its current Font.
        foreach (FontFamily family in FontFamily.Families)
        {
          if (family.Name == fontname)
          {
            Font = new System.Drawing.Font(fontname, fontSize);
          }
        }

        textAlpha = skinReadWrite.GetValueAsInt(ctrlName, "TextAlpha(0-255)", textAlpha);
        if (textAlpha > 255)
        {
          textAlpha = 255;
        }

        // Any value other than "Right" or "Center" gives left alignment.
        string align = skinReadWrite.GetValueAsString(ctrlName, "TextAlign", "Left");
        if (align == "Right")
        {
          textAlign = ContentAlignment.MiddleRight;
        }
        else if (align == "Center")
        {
          textAlign = ContentAlignment.MiddleCenter;
        }
        else
        {
          textAlign = ContentAlignment.MiddleLeft;
        }

        textColor1 = Color.FromArgb(textAlpha, Color.FromName(skinReadWrite.GetValueAsString(ctrlName, "NofocusTextColor1", "Silver")));
        textColor2 = Color.FromArgb(textAlpha, Color.FromName(skinReadWrite.GetValueAsString(ctrlName, "NofocusTextColor2", "Silver")));
        selectedTextColor1 = Color.FromArgb(textAlpha, Color.FromName(skinReadWrite.GetValueAsString(ctrlName, "FocusTextColor1", "Silver")));
        selectedTextColor2 = Color.FromArgb(textAlpha, Color.FromName(skinReadWrite.GetValueAsString(ctrlName, "FocusTextColor2", "Silver")));

        string nofocusBackground = MPD2Utils.PathSkinImages + skinReadWrite.GetValueAsString(ctrlName, "NoFocusTexture", "");
        string focusBackground = MPD2Utils.PathSkinImages + skinReadWrite.GetValueAsString(ctrlName, "FocusTexture", "");

        DefaultCover = MPD2Utils.PathSkinImages + skinReadWrite.GetValueAsString(ctrlName, "DefaultCoverArt", "");
        DefaultFolder = MPD2Utils.PathSkinImages + skinReadWrite.GetValueAsString(ctrlName, "DefaultFolderArt", "");
        // Textures are scaled once to ItemRect's size, which depends on the ItemHeight at this
        // moment. A missing file leaves that texture null, and DrawItem then skips it.
        if (File.Exists(focusBackground))
        {
          using (Image source = Image.FromFile(focusBackground))
            focus = new Bitmap(source, ItemRect.Size);
        }
        if (File.Exists(nofocusBackground))
        {
          using (Image source = Image.FromFile(nofocusBackground))
            nofocus = new Bitmap(source, ItemRect.Size);
        }

        // The control starts hidden; UpdateList does nothing until something makes it visible.
        Visible = false;

        // The background is captured after size and location are set, so the copied region matches
        // the control's final place on the parent.
        BackgroundImage = GetBackgroundImage();
        StartThread();
      }
    }

    /// <summary>
    /// Each press selects the row under the pointer at once; Clicks lets a second press on the same
    /// spot activate it.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      isMouseDown = true;
      Clicks++;
      MouseY = e.Y;
      SelectItem(e.X, e.Y);
      base.OnMouseDown(e);
    }

    /// <summary>
    /// Dragging scrolls by one row each time the pointer moves more than 15 px from the anchor, and
    /// the anchor then moves to the pointer. Starting at y 100, moving to 116 advances
    /// FirstVisibleIndex by one and the next step needs y above 131. Any such move also cancels a
    /// pending double press.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      if (e.Y > MouseY + 15)
      {
        Clicks = 0;
        // Scrolling down stops once the last row shows at the bottom of the last full page.
        if (isMouseDown && FirstVisibleIndex < (Count - VisibleRowsCount) && e.Y < Bottom)
        {
          FirstVisibleIndex++;
          SelectItem(e.X, e.Y);
          MouseY = e.Y;
        }
      }
      if (e.Y < MouseY - 15)
      {
        Clicks = 0;
        if (isMouseDown && FirstVisibleIndex > 0 && e.Y > Top)
        {
          FirstVisibleIndex--;
          SelectItem(e.X, e.Y);
          MouseY = e.Y;
        }
      }
      // Every move calls GUIBase.ResetWindowTimeout, whether or not it scrolled.
      GUIBase.ResetWindowTimeout();
      base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      isMouseDown = false;
      base.OnMouseUp(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics g = e.Graphics;

      // Clipping to the inner rect cuts off the extra row that DrawRows paints.
      g.SetClip(ItemInnerClientRect);
      DrawRows(g);
      g.SetClip(ClientRectangle);

      base.OnPaint(e);
    }

    /// <summary>
    /// Polling runs only while the parent is shown. On hide, the rows and every change marker are
    /// cleared so the next show rebuilds from scratch.
    /// </summary>
    protected override void OnParentVisibleChanged(EventArgs e)
    {
      base.OnParentVisibleChanged(e);
      if (Parent.Visible)
      {
        StartThread();
      }
      else
      {
        StopThread();
        Items.Clear();
        menuWindowId = -1;
        firstItemPath = null;
        lastListItem = null;
      }
    }

    /// <summary>
    /// The background copy depends on size, so it is captured again. The old bitmap is disposed
    /// only after the new one is in place, so painting never sees a disposed image.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);

      Image oldBackground = BackgroundImage;
      BackgroundImage = GetBackgroundImage();
      if (oldBackground != null) oldBackground.Dispose();
    }

    // Keeps the first visible row within the list, so a list rebuilt shorter shows no empty rows.
    private void RecalcScroll()
    {
      FirstVisibleIndex = Math.Max(0, Math.Min(FirstVisibleIndex, Count - VisibleRowsCount));
    }

    /// <summary>
    /// Selects the row under a point: the previous row is cleared, the new one is marked,
    /// FocusedItem is set (raising SelectedIndexChanged) and the choice is pushed to MediaPortal.
    /// Points past the last item change nothing but the old mark.
    /// </summary>
    public void SelectItem(int x, int y)
    {
      int nItem = 0;
      int ItemX = 0;
      int ItemY = 0;

      InterpretCoords(x, y, out ItemX, out ItemY, out nItem);

      if (LastSelectionIndex < Count)
      {
        Items[LastSelectionIndex].Selected = false;
      }

      if (nItem < Count)
      {
        Items.ClearSelection(Items[nItem]);
        LastSelectionIndex = nItem;
        Items[nItem].Selected = true;
        FocusedItem = Items[nItem];
        SelectFocusedItemInMediaPortal();
      }
    }

    /// <summary>
    /// Selects by facade index. If the row is off screen, it is scrolled to become the bottom row.
    /// With 5 visible rows, Count 20 and index 12, FirstVisibleIndex becomes 8; an index below 4
    /// scrolls to the top instead. An index of -1 only clears the old mark.
    /// </summary>
    private void SelectItemIndex(int index)
    {
      if (LastSelectionIndex < Count)
      {
        Items[LastSelectionIndex].Selected = false;
      }

      if (index < Count && index != -1)
      {
        Items.ClearSelection(Items[index]);
        LastSelectionIndex = index;
        Items[index].Selected = true;
        FocusedItem = Items[index];

        if (!IsItemVisible(FocusedItem))
        {
          int newFirst = index - (VisibleRowsCount - 1);
          if ((newFirst <= (Count - VisibleRowsCount)) && (index >= VisibleRowsCount - 1))
          {
            FirstVisibleIndex = newFirst;
          }
          else
          {
            FirstVisibleIndex = 0;
          }
        }
      }
      RecalcScroll();
    }

    /// <summary>
    /// Same as SelectItemIndex but finds the row by text. Empty text is ignored entirely, and a
    /// match index of -1 only clears the old mark.
    /// </summary>
    private void SelectItemText(string text)
    {
      if (text != "")
      {
        int k = Items.FindItemIndex(Items.FindItemText(text));
        if (LastSelectionIndex < Count)
        {
          Items[LastSelectionIndex].Selected = false;
        }

        if (k < Count && k != -1)
        {
          Items.ClearSelection(Items[k]);
          LastSelectionIndex = k;
          Items[k].Selected = true;
          FocusedItem = Items[k];

          if (!IsItemVisible(FocusedItem))
          {
            int newFirst = k - (VisibleRowsCount - 1);
            if ((newFirst <= (Count - VisibleRowsCount)) && (k >= VisibleRowsCount - 1))
            {
              FirstVisibleIndex = newFirst;
            }
            else
            {
              FirstVisibleIndex = 0;
            }
          }
        }
        RecalcScroll();
      }
    }

    /// <summary>
    /// First tick fires immediately, then every 250 ms; a second call while running does nothing.
    /// </summary>
    private void StartThread()
    {
      if (timer == null)
      {
        timer = new System.Threading.Timer(UpdateItems, null, 0, 250);
      }
    }

    /// <summary>
    /// Disposing and nulling lets StartThread create a fresh timer later.
    /// </summary>
    private void StopThread()
    {
      if (timer != null)
      {
        timer.Dispose();
        timer = null;
      }
    }

    /// <summary>
    /// Runs on the UI thread through UpdateItems. It does nothing while hidden or while
    /// GUIWindowManager.IsRouted is set, and it picks the source to mirror from the active window's
    /// contents.
    /// </summary>
    private void UpdateList()
    {
      try
      {
        if (Visible && !GUIWindowManager.IsRouted)
        {
          CurrentMPWindowId = GUIWindowManager.ActiveWindowEx;

          if (isListWindow())
          {
            // Any list window resets menuWindowId, so going back to a menu reloads it.
            menuWindowId = -1;
            if (Facade.ListLayout != null && Facade.ListLayout.IsFocused)
            {
              CurrentButtonGroup = null;
              NewButtonGroup = null;
              // The facade is mirrored only when its list or cover flow layout holds focus and is
              // also the current layout.
              if (Facade.CurrentLayout == GUIFacadeControl.Layout.List) LoadListContent();
            }
            else if (Facade.CoverFlowLayout != null && Facade.CoverFlowLayout.IsFocused)
            {
              CurrentButtonGroup = null;
              NewButtonGroup = null;
              if (Facade.CurrentLayout == GUIFacadeControl.Layout.CoverFlow) LoadListContent();
            }
            else
            {
              // Setting firstItemPath to "-" makes the next LoadListContent see a changed first path
              // and rebuild, once focus returns to the facade.
              firstItemPath = "-";
              lastListItem = null;
              // With focus off the facade, a button group on the same window is mirrored instead;
              // with none, the rows are cleared.
              if (isButtonMenu())
              {
                LoadButtonGroupItems();
              }
              else if (!isButtonMenu() && Items.Count > 0)
              {
                Items.Clear();
                Invalidate();
              }
            }
          }
          else if (isMenuWindow())
          {
            isButtonGroupFocused = false;
            isFacadeFocused = false;
            firstItemPath = "-";
            lastListItem = null;
            LoadMenuItems();
          }
          else if (!isListWindow() && !isMenuWindow())
          {
            firstItemPath = "-";
            lastListItem = null;
            menuWindowId = -1;
            if (isButtonMenu())
            {
              LoadButtonGroupItems();
            }
            else if (!isButtonMenu() && Items.Count > 0)
            {
              Items.Clear();
              Invalidate();
            }
          }
        }
      }
      catch (Exception ex)
      {
        MPD2Log.Error(ex.ToString());
      }
    }

    /// <summary>
    /// Set while a tick is inside Invoke, so overlapping timer callbacks skip instead of queuing
    /// more work onto the UI thread.
    /// </summary>
    private bool IsGetttingList = false;

    /// <summary>
    /// Timer callback. It skips while MediaPortal's graphics context is stopping or its main thread
    /// is not running. Invoke blocks this timer thread until UpdateList returns.
    /// </summary>
    private void UpdateItems(object state)
    {
      if (GUIGraphicsContext.CurrentState != GUIGraphicsContext.State.STOPPING && GUIBase.IsMainThreadRunning)
      {
        if (!IsGetttingList)
        {
          IsGetttingList = true;
          Invoke(new MethodInvoker(UpdateList));
          IsGetttingList = false;
        }
      }
    }

    [Browsable(false)]
    public int Count
    {
      get
      {
        return Items.Count;
      }
    }

    /// <summary>
    /// The getter returns null once the item is no longer in Items. The setter acts only on a real
    /// change: it repaints, including children, and raises SelectedIndexChanged.
    /// </summary>
    public MPD2ListItem FocusedItem
    {
      get
      {
        if (focusedItem == null || (Items.FindItemIndex(focusedItem) < 0))
        {
          focusedItem = null;
        }
        return focusedItem;
      }
      set
      {
        if (!(focusedItem == value))
        {
          focusedItem = value;
          if (!DesignMode)
          {
            Invalidate(true);
          }
          if (SelectedIndexChanged != null)
          {
            SelectedIndexChanged(this);
          }
        }
      }
    }

    /// <summary>
    /// Used as a divisor by VisibleRowsCount and InterpretCoords, so a zero height would make those
    /// divisions throw.
    /// </summary>
    public int ItemHeight
    {
      get
      {
        return m_nItemHeight;
      }
      set
      {
        m_nItemHeight = value;

        if (DesignMode && Parent != null)
          Parent.Invalidate();
      }
    }

    /// <summary>
    /// ClientRectangle with width and height clamped to zero or more; rows, clipping and hit tests
    /// all use it.
    /// </summary>
    public Rectangle ItemInnerClientRect
    {
      get
      {
        Rectangle rect = ClientRectangle;

        // Width cannot be negative
        if (rect.Width < 0)
          rect.Width = 0;

        // Height cannot be negative
        if (rect.Height < 0)
          rect.Height = 0;

        return rect;
      }
    }

    /// <summary>
    /// Fixed padding; DrawItemText adds it twice to the measured text height.
    /// </summary>
    [Browsable(false)]
    public int ItemPaddingSize
    {
      get
      {
        return 2;
      }
    }

    /// <summary>
    /// Height is the whole rows' worth of visible space; it sizes the textures and gives DrawRows
    /// its starting Y. DrawItem places rows horizontally from ItemInnerClientRect and 0, not from
    /// this X.
    /// </summary>
    [Browsable(false)]
    public Rectangle ItemRect
    {
      get
      {
        return new Rectangle
          {
            X = Width,
            Y = 0,
            Width = Width,
            Height = VisibleRowsCount * ItemHeight
          };
      }
    }

    [Category("Behavior"), Description("The Collection of items associated with this ListControl")]
    public ItemCollection Items
    {
      get
      {
        return m_Items;
      }
    }

    /// <summary>
    /// The height of the tallest item in the list. Calculated as you draw the items.
    /// </summary>
    protected int MaxHeight
    {
      get
      {
        return maxHeight;
      }
      // Accepts only larger values. With AutoHeight, 17 then 19 sets ItemHeight to 19, and a later
      // 18 is ignored.
      set
      {
        if (value > maxHeight)
        {
          maxHeight = value;

          if (AutoHeight)
          {
            ItemHeight = MaxHeight;
            if (!DesignMode)
            {
              Invalidate(true);
            }
          }
        }
      }
    }

    [Browsable(false)]
    protected int TotalItemHeight
    {
      get
      {
        return ItemHeight * Items.Count;
      }
    }

    /// <summary>
    /// Integer division counts only full rows: height 100 with ItemHeight 24 gives 4.
    /// </summary>
    [Browsable(false)]
    protected int VisibleRowsCount
    {
      get
      {
        return ItemInnerClientRect.Height / ItemHeight;
      }
    }

    public delegate void ClickedEventHandler(object source);

    /// <summary>
    /// Raised by the FocusedItem setter with this control as source.
    /// </summary>
    public event ClickedEventHandler SelectedIndexChanged;
  }
}
