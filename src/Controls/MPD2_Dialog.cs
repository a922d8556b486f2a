namespace MPDisplay2.Controls
{
  /// <summary>
  /// A skinned dialog: it loads its controls as a window does, and DialogOpen shows it above the
  /// current window or takes it away again.
  /// </summary>
  public class MPD2_Dialog : MPD2_Window
  {
    private int dialogId = 0;

    public int DialogID
    {
      get { return dialogId; }
      set { dialogId = value; }
    }

    public void DialogOpen()
    {
      if (Visible)
      {
        Visible = false;
      }
      else
      {
        BringToFront();
        Visible = true;
      }
    }
  }
}
