/*
 * A WinForms list control that paints all its text items, optionally with check boxes, into one
 * bitmap shown by a PictureBox. The PictureBox is as tall as the whole list, and the control's
 * AutoScroll scrolls it. Changes to items, selection and most display settings call ResizeIm when
 * the height may change, then DrawAll, which repaints the whole bitmap through the shared gr
 * field. Mouse handlers on the picture turn a press into a selection, a check toggle or the start
 * of a drag. The drag state set in im_MouseDown is updated in im_MouseMove and committed and
 * cleared in im_MouseUp. Selection, check and move changes are reported through three events.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;

namespace SelsaLin
{
[DefaultEvent("SelectedItemChanged")]
[ToolboxBitmap(typeof(SelsaLin.EListBox), "EListBox.bmp")] //иконка из файла в сборке
public class EListBox : UserControl
{
  public delegate void SelectedItemChangedDelegate(Object Sender);
  public event SelectedItemChangedDelegate SelectedItemChanged;

  /// <summary>
  /// Raised by the SelectedIndex setter only when the index really changes; RemoveAt, Clear, Refill
  /// and a drag change actI directly without raising it.
  /// </summary>
  public void OnSelectedItemChanged()
  {
    if (SelectedItemChanged != null)
      SelectedItemChanged(this);
  }

  public delegate void CheckChangedDelegate(Object Sender, Int32 ind);
  public event CheckChangedDelegate CheckChanged;

  /// <summary>
  /// Raised by SetCheck for the clicked index only; items unchecked as a side effect in
  /// single-check mode get no event of their own.
  /// </summary>
  public void OnCheckChanged(Int32 ind)
  {
    if (CheckChanged != null)
      CheckChanged(this, ind);
  }

  public delegate void MoveItemDelegate(Object Sender, Int32 oldInd, Int32 newInd);
  public event MoveItemDelegate MoveItem;

  /// <summary>
  /// Raised after Itm has already been reordered, so handlers see the new order.
  /// </summary>
  public void OnMoveItem(Int32 oldInd, Int32 newInd)
  {
    if (MoveItem != null)
      MoveItem(this, oldInd, newInd);
  }

  /// <summary>
  /// Draws into the current im.Image; ResizeIm replaces it together with the bitmap, so DrawAll
  /// always paints the bitmap being shown.
  /// </summary>
  Graphics gr;

  /// <summary>
  /// Changing this list directly does not resize or repaint the control until Refresh or another
  /// member that redraws is called.
  /// </summary>
  public List<Item> Itm = new List<Item>();

  public class Item
  {
    public Boolean Checked;
    public String Str;
    public Int32 Tag;
    public Brush brText;
    public Font Font;

    /// <summary>
    /// Each item gets its own new brush and font unless the caller passes them in.
    /// </summary>
    public Item(String Str)
    {
      this.Str = Str;
      this.brText = new SolidBrush(Color.Black);
      this.Font = new Font("Microsoft Sans Serif", 8.25f);
    }
    public Item(String Str, Boolean Checked)
    {
      this.Str = Str;
      this.Checked = Checked;
      this.brText = new SolidBrush(Color.Black);
      this.Font = new Font("Microsoft Sans Serif", 8.25f);
    }
    public Item(String Str, Boolean Checked, Brush TextBrush)
    {
      this.Str = Str;
      this.Checked = Checked;
      this.brText = TextBrush;
      this.Font = new Font("Microsoft Sans Serif", 8.25f);
    }
    public Item(String Str, Boolean Checked, Brush TextBrush, Font TextFont)
    {
      this.Str = Str;
      this.Checked = Checked;
      this.brText = TextBrush;
      this.Font = TextFont;
    }
  }

  /// <summary>
  /// Drag state: downInd is the pressed row, moveInd the row it would drop into, and pDownY of -1
  /// means no press is in progress.
  /// </summary>
  Int32 downInd = -1;
  Int32 moveInd = -1;
  Int32 pDownY = -1;
  Item DownItm;
  Int32 pMoveY;
  Boolean bMoveItem;

  Pen pnSel = new Pen(Color.Black);
  Brush brSel = new SolidBrush(Color.FromArgb(230, 230, 255));
  /// <summary>
  /// Alpha 100 makes the floating dragged row semi-transparent over the rows beneath it.
  /// </summary>
  Brush brMove = new SolidBrush(Color.FromArgb(100, 230, 230, 255));
  Int32 actI = -1;

  [DefaultValue(-1)]
  public Int32 SelectedIndex
  {
    get { return this.actI; }
    set
    {
      // Valid range is -1 to Count-1, where -1 means no selection.
      if (value < -1 || value >= this.Itm.Count)
        throw new Exception("Ошибка: Индекс вне границ массива.");
      // Returning early avoids a redundant event and repaint.
      if (value == this.actI)
        return;
      this.actI = value;
      this.OnSelectedItemChanged();
      this.DrawAll();
    }
  }

  Boolean checkMode = false;
  Boolean mCheck = true;
  Int32 stepY = 15;
  Boolean moveItems = true;

  [DefaultValue(false)]
  public Boolean CheckMode
  {
    get { return this.checkMode; }
    set
    {
      this.checkMode = value;
      this.DrawAll();
    }
  }

  [DefaultValue(true)]
  public Boolean MultCheck
  {
    get { return this.mCheck; }
    set { this.mCheck = value; }
  }

  Boolean readOnly = false;

  [DefaultValue(false)]
  public Boolean ReadOnly
  {
    get { return this.readOnly; }
    set
    {
      this.readOnly = value;
      this.DrawAll();
    }
  }

  /// <summary>
  /// Row height in pixels. It must be positive because hit testing and drag math divide by it.
  /// </summary>
  [DefaultValue(15)]
  public Int32 StepY
  {
    get { return this.stepY; }
    set
    {
      this.stepY = value;
      this.ResizeIm();
      this.DrawAll();
    }
  }

  public Int32 Count
  {
    get { return this.Itm.Count; }
  }

  [DefaultValue(true)]
  public Boolean MoveItems
  {
    get { return this.moveItems; }
    set { this.moveItems = value; }
  }

  Color bkColor = Color.White;

  public Color BkColor
  {
    get { return this.bkColor; }
    // The setter does not repaint; the new color appears at the next DrawAll.
    set { this.bkColor = value; }
  }

  public EListBox()
  {
    InitializeComponent();

    // An initial bitmap at designer size ensures gr exists even if ResizeIm returns early.
    this.im.Image = new Bitmap(im.Width, im.Height);
    this.gr = Graphics.FromImage(im.Image);

    ResizeIm();
    this.DrawAll();
  }

  public void Refill(String[] strL)
  {
    this.Clear();
    this.actI = -1;
    for (Int32 i = 0; i < strL.Length; i++)
      this.Itm.Add(new Item(strL[i], false));
    ResizeIm();
    this.DrawAll();
  }

  /// <summary>
  /// Adopts the caller's list object itself, so later changes the caller makes to that list show up
  /// here.
  /// </summary>
  public void Refill(List<Item> itmL)
  {
    this.actI = -1;
    this.Itm = itmL;
    ResizeIm();
    this.DrawAll();
  }

  public override void Refresh()
  {
    ResizeIm();
    this.DrawAll();
    base.Refresh();
  }

  public void Add(String s, Boolean Checked)
  {
    this.Itm.Add(new Item(s, Checked));
    ResizeIm();
    this.DrawAll();
  }
  public void Add(String s)
  {
    this.Add(s, false);
  }

  /// <summary>
  /// Keeps the selection on the same item: with actI 5, removing index 2 gives 4, and removing the
  /// selected item clears it.
  /// </summary>
  public void RemoveAt(Int32 ind)
  {
    this.Itm.RemoveAt(ind);
    if (this.actI == ind) this.actI = -1;
    else if (this.actI > ind) this.actI--;
    ResizeIm();
    this.DrawAll();
  }

  public void InsertBefor(Int32 ind, String s, Boolean Checked)
  {
    this.Itm.Insert(ind, new Item(s, Checked));
    // With actI 3, inserting at 3 moves the selection to 4; -1 is never shifted because ind is not
    // negative.
    if (this.actI >= ind) this.actI++;
    ResizeIm();
    this.DrawAll();
  }

  public void Clear()
  {
    this.Itm.Clear();
    this.actI = -1;
    ResizeIm();
    this.DrawAll();
  }

  public void SetCheck(Int32 ind, Boolean Checked)
  {
    if (this.Itm[ind].Checked == Checked) return;
    this.Itm[ind].Checked = Checked;
    // In single-check mode, checking one item unchecks all others; unchecking never touches the
    // rest.
    if (Checked && !this.mCheck)
      for (Int32 i = 0; i < this.Itm.Count; i++)
        if (i != ind && this.Itm[i].Checked)
          this.Itm[i].Checked = false;
    this.DrawAll();

    this.OnCheckChanged(ind);
  }

  public void ScrollToSelect()
  {
    if (!this.VerticalScroll.Visible) return;
    if (SelectedIndex == -1) return;
    // Example: stepY 15, index 20, scroll 100, height 146 gives y1 200 and y2 215. The row is
    // below the view, so yPos becomes 100 + 215 - 73 = 242, placing its bottom edge at mid-height.
    Int32 y0 = SelectedIndex * this.stepY;
    Int32 y1 = y0 - this.VerticalScroll.Value;
    Int32 y2 = y0 + this.stepY - this.VerticalScroll.Value;
    if (y1 >= 0 && y2 < this.ClientRectangle.Height)
      return;
    Int32 yPos = this.VerticalScroll.Value;
    if (y1 < 0)
      yPos -= (this.ClientRectangle.Height / 2) - y1;
    if (y2 >= this.ClientRectangle.Height)
      yPos += (y2) - this.ClientRectangle.Height / 2;
    if (yPos < 0) yPos = 0;
    if (yPos > this.VerticalScroll.Maximum) yPos = this.VerticalScroll.Maximum;
    this.AutoScrollPosition = new Point(0, yPos);
  }

  /// <summary>Перерисовывает всю картинку</summary>
  void DrawAll()
  {
    this.gr.Clear(this.bkColor);
    Int32 yi, y, dy;
    for (yi = 0; yi < this.Itm.Count; yi++)
    {
      y = yi * stepY;
      // Offset that vertically centers text, measured with a sample string in this item's font.
      dy = (Int32)((stepY - gr.MeasureString("рЦЩЙ", this.Itm[yi].Font).Height) / 2f);
      if (this.bMoveItem)
      {
        // Rows between the origin and the drop row shift one row toward the origin to open a gap.
        // With downInd 5 and moveInd 2, rows 2 to 4 draw one row lower and row 2 is left empty.
        if (downInd != moveInd)
        {
          if (downInd > moveInd && moveInd <= yi && yi <= downInd)
            y += stepY;
          if (downInd < moveInd && moveInd >= yi && yi >= downInd)
            y -= stepY;
        }
        if (yi == downInd) continue;
      }
      // No selection highlight in read-only mode.
      if (yi == this.actI && !this.readOnly)
      {
        gr.FillRectangle(this.brSel, 0, y, im.Width, stepY);
        gr.DrawRectangle(this.pnSel, -1, y, im.Width + 1, stepY);
      }
      if (this.checkMode)
      {
        // The check box fills the first stepY-wide column, inset 2 pixels, and text starts after
        // it.
        gr.FillRectangle(Brushes.White, 2, y + 2, stepY - 4, stepY - 4);
        gr.DrawRectangle(Pens.Black, 2, y + 2, stepY - 4, stepY - 4);
        if (this.Itm[yi].Checked)
        {
          gr.DrawLine(Pens.Blue, 4, y + 6, stepY / 3, y + stepY - 5);
          gr.DrawLine(Pens.Blue, stepY / 3, y + stepY - 5, stepY - 5, y + 4);
        }
        gr.DrawString(this.Itm[yi].Str, this.Itm[yi].Font, this.Itm[yi].brText, stepY, y + dy);
      }
      else
        gr.DrawString(this.Itm[yi].Str, this.Itm[yi].Font, this.Itm[yi].brText, 0, y + dy);
    }
    Int32 yrem;
    if (this.bMoveItem)
    {
      dy = (Int32)((stepY - gr.MeasureString("рЦЩЙ", this.DownItm.Font).Height) / 2f);
      // The floating row keeps its original row-aligned top and follows the pointer offset. With
      // pDownY 37, stepY 15 and pMoveY 52, it is drawn at 30 + 15 = 45.
      yrem = (pDownY / stepY) * stepY + pMoveY - pDownY;
      if (this.checkMode)
      {
        gr.FillRectangle(this.brMove, stepY, yrem, im.Width, stepY);
        gr.DrawString(this.DownItm.Str, this.DownItm.Font, this.DownItm.brText, stepY, yrem + dy);
      }
      else
      {
        gr.FillRectangle(this.brMove, 0, yrem, im.Width, stepY);
        gr.DrawString(this.DownItm.Str, this.DownItm.Font, this.DownItm.brText, 0, yrem + dy);
      }
    }
    im.Refresh();
  }

  void ResizeIm()
  {
    // Skipped while the control or picture has no size, such as during layout.
    if (this.Width <= 0 || im.Width <= 0 || im.Height <= 0) return;
    // The extra pixel leaves room for the selection rectangle's bottom edge on the last row.
    Int32 h = this.Itm.Count * stepY + 1;
    im.Height = h;
    // The previous bitmap and its Graphics, if any, are released once the new ones replace them.
    if (this.gr != null) this.gr.Dispose();
    Image old = im.Image;
    im.Image = new Bitmap(im.Width, h);
    if (old != null) old.Dispose();
    this.gr = Graphics.FromImage(im.Image);
  }

  /// <summary>
  /// Set only while picture presses are forwarded, so EListBox_MouseDown can tell them from presses
  /// on the blank area below the picture.
  /// </summary>
  Boolean bImMouseDown = false;
  private void im_MouseDown(object sender, MouseEventArgs e)
  {
    if (this.readOnly)
    {
      this.bImMouseDown = true;
      this.OnMouseDown(e);
      this.bImMouseDown = false;
      return;
    }
    Int32 ind = e.Y / this.stepY;
    if (ind < 0 || ind >= this.Itm.Count)
    {
      this.SelectedIndex = -1;
      this.bImMouseDown = true;
      this.OnMouseDown(e);
      this.bImMouseDown = false;
      return;
    }
    // Clicking the check box column toggles the item without selecting it or starting a drag.
    if (this.checkMode && e.X < this.stepY)
    {
      this.SetCheck(ind, !this.Itm[ind].Checked);
      this.bImMouseDown = true;
      this.OnMouseDown(e);
      this.bImMouseDown = false;
      return;
    }
    this.SelectedIndex = ind;  // вызовет событие OnSelectedItemChanged и перерисуется сам
    // Only this path sets pDownY, so drags can start only from a press on an item's text.
    this.DownItm = this.Itm[this.actI];
    this.downInd = ind;
    this.moveInd = this.downInd;
    this.pDownY = e.Y;
    this.bImMouseDown = true;
    this.OnMouseDown(e);
    this.bImMouseDown = false;
  }

  private void im_MouseMove(object sender, MouseEventArgs e)
  {
    this.OnMouseMove(e);
    this.pMoveY = e.Y;
    // A move of more than one pixel is needed, so small jitter during a click does not start a
    // drag.
    if (this.pDownY != -1 && this.moveItems && Math.Abs(this.pMoveY - this.pDownY) > 1)
    {
      this.bMoveItem = true;
      // Rounds to the nearest row. With pDownY 37, stepY 15 and pMoveY 70, (30 + 33 + 7) / 15 = 4,
      // which is then clamped to the list.
      this.moveInd = (pDownY / stepY * stepY + pMoveY - pDownY + stepY / 2) / stepY;
      if (this.moveInd < 0)
        this.moveInd = 0;
      if (this.moveInd >= this.Itm.Count)
        this.moveInd = this.Itm.Count - 1;
      this.DrawAll();
    }
  }

  private void im_MouseUp(object sender, MouseEventArgs e)
  {
    this.OnMouseUp(e);
    if (this.bMoveItem)
    {
      if (this.downInd != this.moveInd)
      {
        //  если перемещение возможно - не должно происходить исключений
        this.Itm.RemoveAt(this.downInd);
        // After the removal, inserting at moveInd leaves the item at index moveInd whether it
        // moved up or down. The selection follows it without raising SelectedItemChanged.
        this.Itm.Insert(this.moveInd, this.DownItm);
        this.actI = this.moveInd;
        this.OnMoveItem(this.downInd, this.moveInd);
      }
      this.DrawAll();
    }
    this.DownItm = null;
    this.pDownY = -1;
    // This second repaint, with bMoveItem cleared, removes the floating copy and the gap.
    if (this.bMoveItem)
    {
      this.bMoveItem = false;
      this.DrawAll();
    }
    this.Focus();
  }

  private void im_MouseLeave(object sender, EventArgs e)
  {
    this.OnMouseLeave(e);
  }

  private void EListBox_Resize(object sender, EventArgs e)
  {
    ResizeIm();
    this.DrawAll();
  }

  private void EListBox_MouseDown(object sender, MouseEventArgs e)
  {
    // A press outside any forwarded picture press clears the selection.
    if (!this.bImMouseDown && !this.readOnly)
      this.SelectedIndex = -1;
  }

  private void im_MouseDoubleClick(object sender, MouseEventArgs e)
  {
    this.OnMouseDoubleClick(e);
  }

  private void im_DoubleClick(object sender, EventArgs e)
  {
    this.OnDoubleClick(e);
  }

  private IContainer components = null;
  private PictureBox im;

  protected override void Dispose(Boolean disposing)
  {
    if (disposing && (components != null))
      components.Dispose();
    base.Dispose(disposing);
  }

  /// <summary>
  /// The picture is anchored left and right so its width follows the control, while ResizeIm sets
  /// its height. AutoScroll shows a scroll bar when it is taller than the control.
  /// </summary>
  private void InitializeComponent()
  {
    this.im = new PictureBox();
    ((ISupportInitialize)(this.im)).BeginInit();
    this.SuspendLayout();
    // 
    // im
    // 
    this.im.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    this.im.Location = new Point(0, 0);
    this.im.Name = "im";
    this.im.Size = new Size(146, 47);
    this.im.TabIndex = 0;
    this.im.TabStop = false;
    this.im.DoubleClick += new EventHandler(this.im_DoubleClick);
    this.im.MouseDoubleClick += new MouseEventHandler(this.im_MouseDoubleClick);
    this.im.MouseDown += new MouseEventHandler(this.im_MouseDown);
    this.im.MouseLeave += new EventHandler(this.im_MouseLeave);
    this.im.MouseMove += new MouseEventHandler(this.im_MouseMove);
    this.im.MouseUp += new MouseEventHandler(this.im_MouseUp);
    // 
    // EListBox
    // 
    this.AutoScaleDimensions = new SizeF(6f, 13f);
    this.AutoScaleMode = AutoScaleMode.Font;
    this.AutoScroll = true;
    this.BackColor = SystemColors.Window;
    this.BorderStyle = BorderStyle.Fixed3D;
    this.Controls.Add(this.im);
    this.MinimumSize = new Size(20, 25);
    this.Name = "EListBox";
    this.Size = new Size(146, 146);
    this.MouseDown += new MouseEventHandler(this.EListBox_MouseDown);
    this.Resize += new EventHandler(this.EListBox_Resize);
    ((ISupportInitialize)(this.im)).EndInit();
    this.ResumeLayout(false);
  }

}

}
