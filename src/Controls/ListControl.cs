using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using MediaPortal.GUI.Library;
using System.Windows.Forms;

namespace MPDisplay2.Controls
{
    /// <summary>
    /// One row of a list control, holding its text, optional thumbnail, colours, border size,
    /// selection flag and owning control. Setters only store values, so they do not repaint
    /// anything.
    /// </summary>
    public class MPD2ListItem
    {
        #region Variables

        private bool m_bSelected = false;
        private Color m_ForeColor = Color.Black;
        private MPD2_ListControl m_Parent = null;
        private Color m_RowBorderColor = Color.Black;
        private Color m_BackColor = Color.White;
        private int m_nRowBorderSize = 0;
        private string text = string.Empty;
        private string thumbnail = "";
        public Image ThumbImage = null;

        #endregion

        #region Accessors properties

        public string ThumbNail
        {
            get
            {
               
                return thumbnail;
            }
            set
            {
                // The path is stored even when no file exists there. In that case ThumbImage keeps
                // whatever it held before, which is null for a fresh item.
                thumbnail = value;
                if (System.IO.File.Exists(value))
                {
                    // Image.FromFile keeps the file open for as long as the image lives. The file
                    // stays locked while the item holds it, and is let go when a new one replaces it.
                    if (ThumbImage != null) ThumbImage.Dispose();
                    ThumbImage = Image.FromFile(value);
                }
            }
        }
        #endregion Accessors properties

        public MPD2ListItem()
        {
        }

        public MPD2ListItem(MPD2_ListControl parent)
        {
            Parent = parent;
        }


        public int RowBorderSize
        {
            get
            {
                return m_nRowBorderSize;
            }
            set
            {
                m_nRowBorderSize = value;
            }
        }

        public Color BackColor
        {
            get
            {
                return m_BackColor;
            }
            set
            {
                m_BackColor = value;				
            }
        }

        /// <summary>
        /// Gets or sets Border row color
        /// </summary>
        public Color RowBorderColor
        {
            get
            {
                return m_RowBorderColor;
            }
            set
            {
                m_RowBorderColor = value;				
            }
        }

   

        /// <summary>
        /// Gets or sets the Text field value
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;				
            }
        }
        /// <summary>
        /// Gets or sets the Foreground color
        /// </summary>
        public Color ForeColor
        {
            get
            {
                return m_ForeColor;
            }
            set
            {
                m_ForeColor = value;				
            }
        }

        /// <summary>
        /// Gets or sets the Corresponding parent control
        /// </summary>
        public MPD2_ListControl Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        /// <summary>
        /// Gets or sets selection status
        /// </summary>
        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                // Only the flag changes here; nothing is raised or repainted when selection
                // changes.
                if (m_bSelected != value)
                {
                    m_bSelected = value;
                }
            }
        }


    }

    /// <summary>
    /// Class managing ListViewItem list
    /// </summary>
    public class ItemCollection : CollectionBase
    {
        #region Variables

        private MPD2_ListControl m_Parent;
        private bool m_bSuspendEvents = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor. Must specify Parent.
        /// </summary>
        public ItemCollection(MPD2_ListControl newParent)
        {
            Parent = newParent;
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Gets/Sets Event sending
        /// </summary>
        public bool SuspendEvents
        {
            get
            {
                return m_bSuspendEvents;
            }
            set
            {
                m_bSuspendEvents = value;
            }
        }

   

        /// <summary>
        /// Gets or sets the corresponding List Control
        /// </summary>
        public MPD2_ListControl Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                // Re-pointing the collection also re-points every item already in it, so no item
                // keeps a reference to the previous control.
                m_Parent = value;
              
                foreach (MPD2ListItem item in List)
                {
                    item.Parent = m_Parent;
                }
            }
        }

        /// <summary>
        /// Gets the item at the specified index position.
        /// </summary>
        public MPD2ListItem this[int nItemIndex]
        {
            get
            {
                return (MPD2ListItem)List[nItemIndex];
            }
            set
            {
                List[nItemIndex] = value;                
            }
        }

        #endregion

        /// <summary>
        /// Items are added in array order under the list's SyncRoot lock, and each one goes through
        /// Insert so its Parent is set. A null array throws before anything is added.
        /// </summary>
        public void AddRange(MPD2ListItem[] items)
        {
            // Attempts to add a range of items to the list.
            lock (List.SyncRoot)
            {
                for (int i = 0; i < items.Length; i++)
                    Add(items[i]);
            }
        }

        public MPD2ListItem Add(string strItemText, string strItemThumb)
        {
            // An index of -1 makes Insert append at the end.
            return Insert(-1, strItemText, strItemThumb);
        }

        /// <summary>
        /// Adds an item to the end of the the list
        /// </summary>
        public int Add(MPD2ListItem item)
        {
            return Insert(-1, item);
        }

        /// <summary>
        /// Insert an item at the specified position.
        /// </summary>
        public MPD2ListItem Insert(int nIndex,
            string strItemText,
            string strItemThumb)
        {
            // Create a new item and initialize it with necessary paramaters
            MPD2ListItem item = new MPD2ListItem(Parent);

            item.Text = strItemText;

            // The thumbnail is read from disk here, on the calling thread, while the item is being
            // created.
            item.ThumbNail = strItemThumb;

            // Add new item to the list
            Insert(nIndex, item);

            // Return created item for edition
            return item;
        }

        /// <summary>
        /// Insert an item at the specified position.
        /// </summary>
        public int Insert(int nIndex, MPD2ListItem item)
        {
            // The parent must refer to the list control
            item.Parent = Parent;

            // Add the item
            if (nIndex < 0)
            {
                // For a negative index the item is appended and the real position is returned. For
                // example, with 3 items, -1 becomes 3.
                nIndex = List.Add(item);
            }
            else
            {
                // A non-negative index above Count makes List.Insert throw
                // ArgumentOutOfRangeException. Index Count itself appends.
                List.Insert(nIndex, item);
            }

            return nIndex;
        }

        /// <summary>
        /// Removes the item at the specified index from the collection
        /// </summary>
        public void Remove(int nItemIndex)
        {
			// An out-of-range index is ignored silently instead of throwing.
			if (nItemIndex >= Count || nItemIndex < 0)
			{
			return;
			}
            List.RemoveAt(nItemIndex);
        }

        /// <summary>
        /// Find and remove the specified item from the collection
        /// </summary>
        public void Remove(MPD2ListItem item)
        {
            // The item is located with Equals, which here is reference equality. Removing an item
            // that is not in the list does nothing.
            List.Remove(item);
        }


        /// <summary>
        /// Clear item selection
        /// </summary>
        public void ClearSelection()
        {
            for (int i = 0; i < List.Count; i++)
            {
                this[i].Selected = false;
            }
        }

        /// <summary>
        /// Clear item selection
        /// </summary>
        public void ClearSelection(MPD2ListItem itemIgnore)
        {
            for (int i = 0; i < List.Count; i++)
            {
                MPD2ListItem item = this[i];
                if (item != itemIgnore)
                {
                    item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Search for the next item index starting at specified position
        /// </summary>
        public int FindNextItemIndex(int nStartIndex, int nColumn, string strItemText)
        {
            // A start outside 0..Count falls back to 0. A start equal to Count is kept and yields
            // -1. The match is an exact, case-sensitive text comparison, searched forward only
            // with no wrap-around.
            if (nStartIndex < 0 || nStartIndex > Count)
                nStartIndex = 0;

            // Search behind specified index
            for (int i = nStartIndex; i < Count; i++)
            {
                if (strItemText == this[i].Text)
                {
                    return i;
                }
            }

            // Return -1 if search failed.
            return -1;
        }

        public int GetNextSelectedItemIndex(int nStartIndex)
        {
            // The search begins after nStartIndex, so an invalid start is turned into -1 to scan
            // from 0. For example, start 2 checks items 3 to Count-1.
            if (nStartIndex<0 || nStartIndex>Count)
            {
                nStartIndex =-1;
            }

            for (int i = nStartIndex+1; i < Count; i++)
            {
                if (this[i].Selected)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Search and returns the index of the specified item or -1
        /// </summary>
        public int FindItemIndex(MPD2ListItem item)
        {
            // Matches by reference, not by text.
            for (int i = 0; i < Count; i++)
            {
                if (item == this[i])
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the first item whose text matches exactly, or null when none does.
        /// </summary>
        public MPD2ListItem FindItemText(string text)
        {
            for (int i = 0; i < Count; i++)
            {
                if (text == this[i].Text)
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the equivalent vertical string alignement of the specified content alignement
        /// </summary>
        public static StringAlignment ConvertContentAlignmentToVerticalStringAlignment(ContentAlignment alignment)    
        {
            // Near stays the result for any value outside the nine named alignments.
            StringAlignment nativeAlignment = StringAlignment.Near;

            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    nativeAlignment = StringAlignment.Near;
                    break;
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    nativeAlignment = StringAlignment.Center;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    nativeAlignment = StringAlignment.Far;
                    break;
            }

            return nativeAlignment;
        }

        /// <summary>
        /// Returns the equivalent horizontal string alignement of the specified content alignement
        /// </summary>
        public static StringAlignment ConvertContentAlignmentToHorizontalStringAlignment(ContentAlignment alignment)
        {
            // Near stays the result for any value outside the nine named alignments.
            StringAlignment nativeAlignment = StringAlignment.Near;

            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    nativeAlignment = StringAlignment.Near;
                    break;
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    nativeAlignment = StringAlignment.Center;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    nativeAlignment = StringAlignment.Far;
                    break;
            }

            return nativeAlignment;
        }

      

    }
}
