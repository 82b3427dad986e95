/*
 * A WPF control that shows a byte array as a hex dump in a RichTextBox, with a second document of
 * row addresses, and lets the user move a one-character caret and overwrite hex digits in place.
 * ShowText cancels any earlier render, then starts a background task that builds the text and
 * hands each finished block to the UI thread through Dispatcher.Invoke, adding one Run to each
 * paragraph. GetSelectMap turns the selected DataSection ranges into run indexes, which ShowText
 * uses while building and UpdateSelectPage uses later to recolour runs without rebuilding. A 500
 * ms timer blinks the caret. The key handler, the timer callback and the rebuild on a section
 * change all take the static locker.
 */
using HOPE5000.Controls;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace HOPE5000.Themes
{
  public partial class MtpTextBox : UserControl
  {
    /// <summary>
    /// Defaults for the dependency property metadata below: 410 by 715 units, word (two-byte) mode,
    /// blue hex text, read-only, and a start address of 0.
    /// </summary>
    private static int _width = 410, _height = 715;
    private static bool _IsByte = false;
    private static bool _IsDrawAll = false;
    private static System.Windows.Media.Brush _HexDataColor = System.Windows.Media.Brushes.Blue;
    private static bool _IsReadOnly = true;
    private static uint _StartAddress = 0;

    public static readonly DependencyProperty StartAddressProperty =
       DependencyProperty.Register("StartAddress", typeof(uint), typeof(MtpTextBox), new PropertyMetadata(_StartAddress));

    public static readonly DependencyProperty TextBoxHeightProperty =
       DependencyProperty.Register("TextBoxHeight", typeof(int), typeof(MtpTextBox), new PropertyMetadata(_height));

    public static readonly DependencyProperty TextBoxWidthProperty =
       DependencyProperty.Register("TextBoxWidth", typeof(int), typeof(MtpTextBox), new PropertyMetadata(_width));

    public static readonly DependencyProperty HexDataColorProperty =
       DependencyProperty.Register("HexDataColor", typeof(System.Windows.Media.Brush), typeof(MtpTextBox), new PropertyMetadata(_HexDataColor, OnHexDataColorChanged));

    public static readonly DependencyProperty IsReadOnlyProperty =
       DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MtpTextBox), new PropertyMetadata(_IsReadOnly));

    public static readonly DependencyProperty IsByteProperty =
       DependencyProperty.Register("IsByte", typeof(bool), typeof(MtpTextBox), new PropertyMetadata(_IsByte));

    public static readonly DependencyProperty IsHideDataProperty =
       DependencyProperty.Register("IsHideData", typeof(bool), typeof(MtpTextBox), new PropertyMetadata(false));

    public static readonly DependencyProperty IsDrawAllProperty =
    DependencyProperty.Register("IsDrawAll", typeof(bool), typeof(MtpTextBox), new PropertyMetadata(_IsDrawAll));

    /// <summary>
    /// Its default comes from the same static as IsDrawAll, so it starts false.
    /// </summary>
    public static readonly DependencyProperty IsShowPostionProperty =
     DependencyProperty.Register("IsShowPostion", typeof(bool), typeof(MtpTextBox), new PropertyMetadata(_IsDrawAll));

    /// <summary>
    /// Registered under the name "ProgramData". Assigning a new array clears the shown position and
    /// rebuilds the whole text. Writing into the existing array raises no change, because the
    /// stored reference stays the same.
    /// </summary>
    public static readonly DependencyProperty MtpDataProperty =
        DependencyProperty.Register("ProgramData", typeof(byte[]), typeof(MtpTextBox), new PropertyMetadata(MtpDataPropertyChanged));

    /// <summary>
    /// Shares the ProgramData callback, so replacing the lock list also triggers a full rebuild.
    /// The list holds pairs of inclusive byte offsets; see isLock.
    /// </summary>
    public static readonly DependencyProperty LockRangeListProperty =
      DependencyProperty.Register("LockRangeList", typeof(List<int>), typeof(MtpTextBox), new PropertyMetadata(MtpDataPropertyChanged));

    /// <summary>
    /// When this collection is non-null, ShowText cuts the text into 64-unit runs so that each
    /// selected section can be coloured run by run.
    /// </summary>
    public static readonly DependencyProperty SelectSectionColProperty =
      DependencyProperty.Register("SelectSectionCol", typeof(ObservableCollection<DataSection>), typeof(MtpTextBox),
        new PropertyMetadata(OnItemsSourcePropertyChanged));

    /// <summary>
    /// These document, position and header values are stored as dependency properties. The
    /// constructor gives each document its own paragraph from the paragraphs array.
    /// </summary>
    private static readonly DependencyProperty HexDataDocumentProperty =
    DependencyProperty.Register("HexDataDocument", typeof(FlowDocument), typeof(MtpTextBox));

    private static readonly DependencyProperty HexAddressDataDocumentProperty =
      DependencyProperty.Register("HexAddressDataDocument", typeof(FlowDocument), typeof(MtpTextBox));

    private static readonly DependencyProperty CurrentPositionProperty =
    DependencyProperty.Register("CurrentPosition", typeof(string), typeof(MtpTextBox));

    private static readonly DependencyProperty StrHexAdressHeaderProperty =
      DependencyProperty.Register("StrHexAdressHeader", typeof(string), typeof(MtpTextBox));

    /// <summary>
    /// Static, so it is shared by every instance. It holds whichever control last had
    /// SelectSectionCol assigned, and the item-changed handler only checks it for null.
    /// </summary>
    private static MtpTextBox mtpbox;
    /// <summary>
    /// Index 0 holds the hex-data runs and index 1 the address runs. Both paragraphs are kept for
    /// the life of the control, and rendering only clears and refills their Inlines.
    /// </summary>
    Paragraph[] paragraphs = { new Paragraph(), new Paragraph() };
    private Task task;
    private CancellationTokenSource tokenSource;//任務取消令牌
    /// <summary>
    /// Static, so the key handler, the blink timer and section rebuilds of every instance serialise
    /// on this one object.
    /// </summary>
    public static System.Object locker = new System.Object();//鎖定對象

    /// <summary>
    /// Set on the first left-button press, when the blink timer is created. The mouse-up handler
    /// checks it before touching the timer, because the timer is null until then.
    /// </summary>
    private bool OnceFlag;
    /// <summary>
    /// Each document wraps a paragraph from the shared array, so ShowText and UpdateSelectPage can
    /// edit the paragraphs directly and the documents pick up the changes.
    /// </summary>
    public MtpTextBox()
    {
      InitializeComponent();
      this.OnceFlag = false;
      this.StrHexAdressHeader = "";

      HexDataDocument = new FlowDocument(paragraphs[0]);
      HexAddressDataDocument = new FlowDocument(paragraphs[1]);
    }

    public UInt32 StartAddress
    {
      get { return (uint)GetValue(StartAddressProperty); }
      set { SetValue(StartAddressProperty, value); }
    }

    public int TextBoxHeight
    {
      get { return (int)GetValue(TextBoxHeightProperty); }
      set { SetValue(TextBoxHeightProperty, value); }
    }

    public int TextBoxWidth
    {
      get { return (int)GetValue(TextBoxWidthProperty); }
      set { SetValue(TextBoxWidthProperty, value); }
    }

    public System.Windows.Media.Brush HexDataColor
    {
      get { return (System.Windows.Media.Brush)GetValue(HexDataColorProperty); }
      set { SetValue(HexDataColorProperty, value); }
    }

    /// <summary>
    /// Recolours every data run to the new brush, which also drops any section colours until they
    /// are applied again.
    /// </summary>
    private static void OnHexDataColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      MtpTextBox thisbox = o as MtpTextBox;
      if (thisbox != null)
      {
        thisbox.UpdateHexDataColor();
      }
    }

    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    public bool IsByte
    {
      get { return (bool)GetValue(IsByteProperty); }
      set { SetValue(IsByteProperty, value); }
    }

    public bool IsHideData
    {
      get { return (bool)GetValue(IsHideDataProperty); }
      set { SetValue(IsHideDataProperty, value); }
    }

    public bool IsDrawAll
    {
      get { return (bool)GetValue(IsDrawAllProperty); }
      set { SetValue(IsDrawAllProperty, value); }
    }

    public bool IsShowPostion
    {
      get { return (bool)GetValue(IsShowPostionProperty); }
      set { SetValue(IsShowPostionProperty, value); }
    }



    public byte[] ProgramData
    {
      get { return (byte[])GetValue(MtpDataProperty); }
      set { SetValue(MtpDataProperty, value); }
    }

    public List<int> LockRangeList
    {
      get { return (List<int>)GetValue(LockRangeListProperty); }
      set { SetValue(LockRangeListProperty, value); }
    }

    public ObservableCollection<DataSection> SelectSectionCol
    {
      get { return (ObservableCollection<DataSection>)GetValue(SelectSectionColProperty); }
      set { SetValue(SelectSectionColProperty, value); }
    }

    /// <summary>
    /// Used for both ProgramData and LockRangeList. The position text is cleared because its
    /// offsets refer to the old content.
    /// </summary>
    private static void MtpDataPropertyChanged(DependencyObject inDO, DependencyPropertyChangedEventArgs inArgs)
    {
      MtpTextBox thisbox = inDO as MtpTextBox;
      if (thisbox != null)
      {
        thisbox.CurrentPosition = "";
        thisbox.ShowText();
      }
    }

    /// <summary>
    /// Records the sender in the static mtpbox, refreshes the colours or the text, and then moves
    /// the per-item PropertyChanged subscriptions from the old collection to the new one.
    /// </summary>
    private static void OnItemsSourcePropertyChanged(DependencyObject sender,
                                            DependencyPropertyChangedEventArgs e)
    {
      var stb = sender as MtpTextBox;
      mtpbox = stb;
      if (stb != null)
      {
        // Without IsDrawAll, only the existing runs are recoloured, unless they were built without
        // a selection collection. Otherwise the whole text is rebuilt.
        if ((!stb.IsDrawAll && e.OldValue != null) || stb.SelectSectionCol == null)
        {
          stb.UpdateSelectPage();
        }
        else
        {
          // The lock only covers ShowText clearing the paragraphs and starting the task; the
          // background build runs after the lock is released.
          lock (locker)
          {
            stb.ShowText();
          }
        }
        stb.OnItemsSourceChanged((ObservableCollection<DataSection>)e.OldValue,
        (ObservableCollection<DataSection>)e.NewValue);
      }

    }

    /// <summary>
    /// ObservableCollection always implements INotifyCollectionChanged, so these casts work as null
    /// checks. Only the items present at the time of the swap are wired; the collection's own
    /// CollectionChanged event is not subscribed here.
    /// </summary>
    private void OnItemsSourceChanged(ObservableCollection<DataSection> oldValue, ObservableCollection<DataSection> newValue)
    {
      var col = oldValue as INotifyCollectionChanged;
      if (col != null)
      {
        foreach (DataSection item in oldValue)
        {
          item.PropertyChanged -= newValueINotifyCollectionChanged_CollectionChanged;
        }
      }
      col = newValue as INotifyCollectionChanged;
      if (col != null)
      {
        foreach (DataSection item in newValue)
        {
          item.PropertyChanged += newValueINotifyCollectionChanged_CollectionChanged;
        }
      }
    }

    /// <summary>
    /// Fires on any property change of any subscribed DataSection, not only IsSelected, and
    /// recolours the existing runs without rebuilding the text.
    /// </summary>
    private void newValueINotifyCollectionChanged_CollectionChanged(object sender, PropertyChangedEventArgs e)
    {
      if (mtpbox != null)
      {
        this.UpdateSelectPage();
      }
    }

    private FlowDocument HexDataDocument
    {
      get { return (FlowDocument)GetValue(HexDataDocumentProperty); }
      set { SetValue(HexDataDocumentProperty, value); }
    }

    private FlowDocument HexAddressDataDocument
    {
      get { return (FlowDocument)GetValue(HexAddressDataDocumentProperty); }
      set { SetValue(HexAddressDataDocumentProperty, value); }
    }

    private string CurrentPosition
    {
      get { return (string)GetValue(CurrentPositionProperty); }
      set { SetValue(CurrentPositionProperty, value); }
    }

    public string StrHexAdressHeader
    {
      get { return (string)GetValue(StrHexAdressHeaderProperty); }
      set { SetValue(StrHexAdressHeaderProperty, value); }
    }

    /// <summary>
    /// UI Thread Handle
    /// </summary>
    private void UpdateHexDataColor()
    {
      // Update document.
      foreach (System.Windows.Documents.Run item in paragraphs[0].Inlines)
      {
        // Compares before assigning so that runs which already have this brush are left untouched.
        if (!item.Foreground.Equals(HexDataColor))
        {
          item.Foreground = HexDataColor;
        }
      }
    }

    /// <summary>
    /// UI Thread Handle
    /// </summary>
    private void UpdateSelectPage()
    {
      // Keys are run indexes in paragraph 0. Runs missing from the map fall back to HexDataColor,
      // so deselected sections lose their colour here.
      Dictionary<int, Brush> list = GetSelectMap();
      int xi = 0;
      foreach (System.Windows.Documents.Run item in paragraphs[0].Inlines)
      {
        Brush brush = HexDataColor;
        if (list.ContainsKey(xi))
        {
          brush = list[xi];
        }
        if (!item.Foreground.Equals(brush))
        {
          item.Foreground = brush;
        }
        xi++;
      }
    }

    /// <summary>
    /// Maps run index to brush, where one run covers 64 units (the block size ShowText uses
    /// whenever SelectSectionCol is non-null). Example: a selected section from 0x80 to 0x17F with
    /// StartAddress 0 gives len (0x17F-0x80+1)/64 = 4 and startLine 0x80/64 = 2, so keys 2 to 5 get
    /// its colour.
    /// </summary>
    private Dictionary<int, System.Windows.Media.Brush> GetSelectMap()
    {
      Dictionary<int, System.Windows.Media.Brush> colorList = new Dictionary<int, System.Windows.Media.Brush>();
      if (SelectSectionCol != null)
      {
        for (int ssi = 0; ssi < SelectSectionCol.Count; ssi++)
        {
          if (SelectSectionCol[ssi].IsSelected)
          {
            // Integer division drops any partial run. A section shorter than 64 units gives len 0
            // and is not coloured.
            int len = (SelectSectionCol[ssi].nEndAddress - SelectSectionCol[ssi].nStartAddress + 1) / 64;
            int startLine = (SelectSectionCol[ssi].nStartAddress - (int)StartAddress) / 64;
            for (int xi = 0; xi < len; xi++)
            {
              int li = xi + startLine;
              // When sections overlap, the later section in the collection wins.
              if (colorList.ContainsKey(li))
              {
                colorList[li] = SelectSectionCol[ssi].dataColor;
              }
              else
              {
                colorList.Add(li, SelectSectionCol[ssi].dataColor);
              }
            }
          }
        }
      }
      return colorList;
    }

    /// <summary>
    /// 當addr是否落在Lock Range
    /// </summary>
    /// <param name="addr"></param>
    /// <returns></returns>
    public static bool isLock(int addr, List<int> lockRangeList)
    {
      bool ret = false;
      if (lockRangeList != null && lockRangeList.Count > 0)
      {
        // Pairs are read as [start, end] at indexes 2k and 2k+1; a trailing odd element is
        // ignored. Example: {0x10, 0x1F} locks 0x10 through 0x1F inclusive, so 0x1F returns true
        // and 0x20 returns false.
        int total = lockRangeList.Count / 2;
        for (int xi = 0; xi < total; xi++)
        {
          ret = (addr >= lockRangeList[xi * 2] && !(addr > lockRangeList[xi * 2 + 1]));
          if (ret)
          {
            break;
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Runs on the UI thread. It reads every dependency property it needs into locals first,
    /// because the background task may not read them directly.
    /// </summary>
    private void ShowText()
    {
      // Cancelling makes the old task stop at its next loop check, and its pending block writes
      // skip themselves, so two renders never interleave their runs.
      if (task != null && tokenSource != null)
      {
        if (!task.IsCompleted)
        {
          try
          {
            tokenSource.Cancel();
          }
          catch (Exception e)
          {
            Console.WriteLine(e.StackTrace);
          }
        }
      }
      paragraphs[0].Inlines.Clear();
      paragraphs[1].Inlines.Clear();
      if (ProgramData != null && ProgramData.Length > 0)
      {
        // With sections, blocks are 0x40 units so that run index equals address/64, as
        // GetSelectMap expects. Without them, 0x4000 units per block keeps the number of runs
        // small.
        int blockSize;
        bool hasSelect = SelectSectionCol != null;
        if (hasSelect)
        {
          blockSize = 0x40;
        }
        else
        {
          blockSize = 0x4000;
        }
        //同步
        Dictionary<int, System.Windows.Media.Brush> list = null;

        {
          // The colour map is taken once, before the task starts. Later changes to the sections
          // reach the text only through UpdateSelectPage.
          list = GetSelectMap();
        }
        // A unit is one byte, or in word mode two bytes; an odd trailing byte in word mode is not
        // shown.
        int countData = IsByte == true ? ProgramData.Length : (ProgramData.Length / 2);
        byte byteLen = (byte)(IsByte == true ? 1 : 2);
        byte[] programDataCopy = ProgramData;
        List<int> lockList = LockRangeList;
        {
          tokenSource = new CancellationTokenSource();
          CancellationToken ct = tokenSource.Token;
          bool ishide = IsHideData;
          uint startAddress = StartAddress;

          // Each Dispatcher.Invoke blocks this task until the UI thread has run the delegate, so
          // the string buffers are never read and written at the same time.
          task = Task.Factory.StartNew(() =>
          {
            Dispatcher.Invoke(new Action(() =>
            {
              paragraphs[0].Inlines.Clear();
              paragraphs[1].Inlines.Clear();
            }));

            string sectionData = "";
            string sectionAddr = "";
            // Uses the address just past the last unit to choose the width of every address.
            // Example: StartAddress 0xFFF0 with 0x20 units gives 0x10010, so all addresses use six
            // digits.
            ulong sumAddr = startAddress + (ulong)countData;
            string cAddr = sumAddr > 0xFFFF ? "X6" : "X4";
            for (int xi = 0; xi < countData; xi++)
            {
              if (ct.IsCancellationRequested) //是否有取消請求
              {
                return;
              }
              int tmpxi = xi * byteLen;
              string tmp = "";
              // Each byte is put in front of the text already built, so in word mode the
              // higher-index byte comes first: bytes 0x34, 0x12 show as "1234". Hidden data shows
              // "**", and locked bytes (checked by byte offset in ProgramData, not by address)
              // show "--".
              for (int i = 0; i < byteLen; ++i)
              {
                string GetStr = "**";//byte outside
                if (!ishide)
                {
                  GetStr = isLock(tmpxi, lockList) ? "--" : programDataCopy[tmpxi].ToString("X2");
                }
                tmp = GetStr + tmp;
                ++tmpxi;
              }

              // Every unit but the last gets a separator: a newline after each eighth unit,
              // otherwise a space. Each unit therefore takes 3 characters in byte mode or 5 in
              // word mode, so a row is 24 or 40 characters, and the key handler relies on both
              // widths.
              bool sectionChanged = (xi + 1) % 8 == 0;
              if (xi < countData - 1) //留最後一個不添加
              {
                tmp += ((xi > 0) && sectionChanged == true || xi == (countData - 1)) ? "\n" : " ";
              }

              sectionData += tmp;

              // One address line per eight-unit row. The address counts units from StartAddress,
              // not bytes.
              if (xi % 8 == 0) //逢8
              {
                ulong showAddr = startAddress + (ulong)xi;
                string strAddr = showAddr.ToString(cAddr);
                // Four-digit addresses get two leading spaces so they line up with six-digit ones.
                if (strAddr.Length == 4) //靠右對齊但不足6碼
                {
                  strAddr = "  " + strAddr;
                }
                sectionAddr += strAddr + ":\n";
              }

              bool isLastData = xi == countData - 1;
              if ((xi + 1) % blockSize == 0 || isLastData)
              {
                // Adds one data run and one red address run. The buffers are reset even after a
                // cancel so that stale text is not carried forward.
                Dispatcher.Invoke(new Action(() =>//segment every patten page!
                {
                  if (!ct.IsCancellationRequested)
                  {
                    Brush dataColor = HexDataColor;
                    // The number of runs already added is this block's index, which is the key
                    // GetSelectMap uses.
                    int index = paragraphs[0].Inlines.Count;
                    if (hasSelect && list.ContainsKey(index))
                    {
                      dataColor = list[index];
                    }
                    string[] txtRenders = { sectionData, sectionAddr };
                    System.Windows.Media.Brush[] colorRender = { dataColor, System.Windows.Media.Brushes.Red };
                    for (int i = 0; i < paragraphs.Length; ++i)
                    {
                      System.Windows.Documents.Run run = new System.Windows.Documents.Run(txtRenders[i]);
                      run.Foreground = colorRender[i];
                      paragraphs[i].Inlines.Add(run);
                    }
                  }
                  sectionData = "";
                  sectionAddr = "";
                }));
              }
            }
          },
          ct);
        }
      }
    }

    /// <summary>
    /// Counts the characters from the document start to the pointer and divides by the unit width.
    /// Example: 17 characters in word mode gives 17/5 = 3, shown as "0x0003". StartAddress is not
    /// added.
    /// </summary>
    private void GetPositionIn(RichTextBox RTB, TextPointer start)
    {
      if (start != null && start.IsInSameDocument(RTB.Document.ContentStart))
      {
        TextRange selectedRange = new TextRange(RTB.Document.ContentStart, start);
        int posistion = selectedRange.Text.Length;
        int addr = posistion / (IsByte ? 3 : 5);
        CurrentPosition = "0x" + addr.ToString("X").PadLeft(4, '0');
      }
    }

    private void MovePosition(RichTextBox RTB, int offset)
    {
    }

    /// <summary>
    /// Keeps a one-character selection on a hex digit: it moves it with the arrow keys and
    /// overwrites a single nibble of ProgramData when a hex key is typed. Every other key is
    /// swallowed.
    /// </summary>
    private void HexTextBox_PreviewKeyDown(object sender, KeyEventArgs args)
    {

      bool lockTaken = false;
      try
      {
        // Held for the whole handler, so the blink callback cannot reselect the caret in the
        // middle of a move.
        Monitor.Enter(locker, ref lockTaken);

        RichTextBox rtb = args.Source as RichTextBox;
        Key key = args.Key;
        // Insert returns without marking the event handled, so the RichTextBox still gets it.
        if (key == Key.Insert) return;
        // Digit, numpad, A to F and Left/Up/Right/Down are each contiguous ranges of the Key enum;
        // any other key is blocked.
        if ((key < Key.D0 || key > Key.D9) &&
             (key < Key.NumPad0 || key > Key.NumPad9) &&
             (key < Key.A || key > Key.F) &&
             (key < Key.Left || key > Key.Down))
        {
          args.Handled = true; return;
        }

        TextPointer rtbSelectionTPStart = rtb.Selection.Start;
        TextPointer rtbSelectionTPend = rtb.Selection.End;
        // A drag selection longer than one symbol can only be moved with the arrow keys and is
        // never overwritten.
        if (rtbSelectionTPStart.GetOffsetToPosition(rtbSelectionTPend) > 1 &&
            key != Key.Left && key != Key.Right && key != Key.Up && key != Key.Down)
        {
          args.Handled = true;
          return;
        }

        // At the end of the document there is no character to select, so the key passes through
        // unhandled.
        if (rtbSelectionTPStart.GetOffsetToPosition(rtb.Document.ContentEnd) == 0)
        {
          return;
        }
        // Turns the caret into a one-symbol selection and walks forward past spaces, newlines and
        // empty selections, so it covers a hex digit unless the end is reached first.
        rtbSelectionTPend = rtbSelectionTPStart.GetPositionAtOffset(1, LogicalDirection.Backward);
        rtb.Selection.Select(rtbSelectionTPStart, rtbSelectionTPend);

        while ((rtb.Selection.Text == "" || rtb.Selection.Text == " "
                || rtb.Selection.Text == "\r" || rtb.Selection.Text == "\n" || rtb.Selection.Text == "\r\n" || rtb.Selection.IsEmpty
                || rtb.Selection.Text == null) && rtbSelectionTPend.GetOffsetToPosition(rtb.Document.ContentEnd) != 0)
        {
          rtbSelectionTPStart = rtbSelectionTPend;
          rtbSelectionTPend = rtbSelectionTPStart.GetPositionAtOffset(1, LogicalDirection.Backward);
          rtb.Selection.Select(rtbSelectionTPStart, rtbSelectionTPend);
        }

        // Row width in characters (8 units of 5 or 3), used to move the caret by one row.
        int increment = 40;
        if (IsByte)
        {
          increment = 24;
        }

        // Steps back one symbol at a time until a non-blank character is selected, or stops at the
        // document start.
        if (key == Key.Left)
        {
          do
          {
            if (rtbSelectionTPStart.GetOffsetToPosition(rtb.Document.ContentStart) == 0)
            {
              break;
            }
            rtbSelectionTPend = rtbSelectionTPStart;
            rtbSelectionTPStart = rtbSelectionTPStart.GetPositionAtOffset(-1, LogicalDirection.Forward);
            rtb.Selection.Select(rtbSelectionTPStart, rtbSelectionTPend);
            // 光標為空白
            if (!(rtb.Selection.Text == "" || rtb.Selection.Text == " "
                  || rtb.Selection.Text == "\r" || rtb.Selection.Text == "\n" || rtb.Selection.Text == "\r\n" || rtb.Selection.IsEmpty
                || rtb.Selection.Text == null))
            {
              break;
            }
          } while (rtbSelectionTPStart.GetOffsetToPosition(rtb.Document.ContentStart) != 0);

          args.Handled = true; return;
        }

        // Steps forward past blanks. If only blanks remain up to the end, the caret goes back to
        // where it started.
        if (key == Key.Right)
        {
          TextPointer o = rtbSelectionTPStart;
          do
          {
            if (rtbSelectionTPend.GetOffsetToPosition(rtb.Document.ContentEnd) == 0)
            {
              break;
            }
            //start往前一格
            rtbSelectionTPStart = rtbSelectionTPend;
            //end往後一格
            rtbSelectionTPend = rtbSelectionTPStart.GetPositionAtOffset(1, LogicalDirection.Backward);
            //選取
            rtb.Selection.Select(rtbSelectionTPStart, rtbSelectionTPend);
            // 光標為空白
            if (!(rtb.Selection.Text == "" || rtb.Selection.Text == " "
                  || rtb.Selection.Text == "\r" || rtb.Selection.Text == "\n" || rtb.Selection.Text == "\r\n" || rtb.Selection.IsEmpty
                || rtb.Selection.Text == null))
            {
              break;
            }
          } while (rtbSelectionTPend.GetOffsetToPosition(rtb.Document.ContentEnd) != 0);

          if (rtb.Selection.Text == "" || rtb.Selection.Text == " "
                  || rtb.Selection.Text == "\r" || rtb.Selection.Text == "\n" || rtb.Selection.Text == "\r\n" || rtb.Selection.IsEmpty
                || rtb.Selection.Text == null)
          {
            rtbSelectionTPStart = o;
            rtbSelectionTPend = rtbSelectionTPStart.GetPositionAtOffset(1, LogicalDirection.Backward);
            rtb.Selection.Select(rtbSelectionTPStart, rtbSelectionTPend);
          }
          args.Handled = true;
          return;
        }

        // Blocked when fewer than a row plus two symbols lie before the caret; otherwise it moves
        // back exactly one row width in symbols.
        if (key == Key.Up)
        {
          int relInc = rtbSelectionTPStart.GetOffsetToPosition(rtb.Document.ContentStart);
          relInc = -relInc;
          if (relInc < increment + 2)
          {
            args.Handled = true;
            return;
          }
          //往前increment 
          rtbSelectionTPStart = rtbSelectionTPStart.GetPositionAtOffset(-increment, LogicalDirection.Forward);
          rtbSelectionTPend = rtbSelectionTPStart.GetPositionAtOffset(1, LogicalDirection.Backward);
          rtb.Selection.Select(rtbSelectionTPStart, rtbSelectionTPend);
          args.Handled = true;
          return;
        }

        // Blocked near the end in the same way, with a margin of a row plus three symbols, so the
        // caret cannot move onto the last row's trailing edge.
        if (key == Key.Down)
        {
          int relInc = rtbSelectionTPStart.GetOffsetToPosition(rtb.Document.ContentEnd);
          if (relInc < increment + 3)
          {
            args.Handled = true;
            return;
          }
          relInc = rtbSelectionTPStart.GetOffsetToPosition(rtb.Document.ContentEnd);
          //往後increment 
          rtbSelectionTPStart = rtbSelectionTPStart.GetPositionAtOffset(increment, LogicalDirection.Backward);
          rtbSelectionTPend = rtbSelectionTPStart.GetPositionAtOffset(1, LogicalDirection.Forward);
          rtb.Selection.Select(rtbSelectionTPStart, rtbSelectionTPend);
          relInc = rtbSelectionTPStart.GetOffsetToPosition(rtb.Document.ContentEnd);
          args.Handled = true;
          return;
        }

        // Editing checks the RichTextBox's own IsReadOnly and also needs a real character under
        // the caret.
        if (rtb.IsReadOnly || rtb.Selection.Text == "" || rtb.Selection.Text == " " || rtb.Selection.Text == "\r" || rtb.Selection.Text == "\n" || rtb.Selection.Text == "\r\n" || rtb.Selection.IsEmpty || rtb.Selection.Text == null)
        {
          args.Handled = true;
          return;
        }

        //轉HEX值
        string temp = key.ToString();
        // The hex digit is the last character of the key name: "D7" and "NumPad7" give 7, and "A"
        // gives 0xA.
        temp = temp.Substring(temp.Length - 1, 1);
        byte tmpKey = Convert.ToByte(temp, 16);

        // Maps the caret's character offset to a byte. listIndex is the column inside a unit and
        // LineIndex is the unit index.
        TextRange textRange1 = new TextRange(rtb.Document.ContentStart, rtb.Selection.Start);
        int headPosition = textRange1.Text.Length;
        int unitSize = IsByte ? 3 : 5;
        int listIndex = headPosition % unitSize;
        int LineIndex = headPosition / unitSize;
        // In word mode the unit's first byte is at LineIndex*2. Columns 0 and 1 show the
        // higher-index byte (display is reversed), so they step to +1. Example: offset 5 gives
        // unit 1, column 0, byte 3; offset 7 gives column 2, byte 2.
        if (!IsByte)
        {
          LineIndex = LineIndex * 2;
          if (listIndex <= 1)
          {
            LineIndex++;
          }
        }
        if (LineIndex < ProgramData.Length)
        {
          byte ch = ProgramData[LineIndex];//getByte
          bool isHigh = listIndex % 2 == 0 ? true : false;//tab
          // Copies the nibble into both halves, for example 0xA becomes 0xAA, so one value can
          // supply either the high or the low nibble.
          tmpKey = (byte)((tmpKey << 4) ^ tmpKey);

          // Even columns are high nibbles. Example: byte 0x3C with key 7 at a high column gives
          // 0x70 + 0x0C = 0x7C.
          byte getMSB = (byte)((isHigh ? tmpKey : ch) & 0xF0);
          byte getLSB = (byte)((isHigh ? ch : tmpKey) & 0x0F);
          string showKey = rtb.Selection.Text;

          // Locked ("-") and hidden ("*") characters are never written, neither to the array nor
          // to the text.
          if (!showKey.Equals("-") && !showKey.Equals("*"))
          {
            // Writes into the bound array in place, so no property change fires and the text is
            // not rebuilt; only the typed character is replaced on screen.
            ProgramData[LineIndex] = (byte)(getMSB + getLSB);
            rtb.Selection.Text = temp;
          }

          //io pos move
          int unit = ((ProgramData.Length / (IsByte == true ? 1 : 2))) * (IsByte == true ? 3 : 5) - 1;
          // The computed length leaves out the trailing separator, so the caret does not advance
          // past the final digit.
          if (headPosition < (unit - 1))
          {
            rtbSelectionTPend = rtb.Selection.End;
            rtbSelectionTPStart = rtbSelectionTPend.GetPositionAtOffset(1);
            TextRange locationRange = new TextRange(rtbSelectionTPend, rtbSelectionTPStart);

            // After the typed digit, a space is skipped to reach the next unit. At a newline, a
            // run boundary may follow, whose element edges hold no text.
            if (locationRange.Text.Equals(" "))
            {
              rtbSelectionTPend = rtbSelectionTPStart;
              rtbSelectionTPStart = rtbSelectionTPend.GetPositionAtOffset(1);
            }
            else if (locationRange.Text.Equals("\n"))
            {
              //space bytes
              locationRange = new TextRange(rtbSelectionTPend, rtbSelectionTPend.GetPositionAtOffset(1 * 4));
              int textLineSize = locationRange.Text.Length;

              // Four text characters in four symbols means no element edge lies ahead. Otherwise
              // the shortfall below four is the number of edge symbols, and the pointer is moved
              // past that many extra so that it lands on the next digit.
              if (textLineSize == 4)
              {
                rtbSelectionTPend = rtbSelectionTPStart;
                rtbSelectionTPStart = rtbSelectionTPend.GetPositionAtOffset(1);
              }
              else
              {
                rtbSelectionTPend = rtbSelectionTPStart.GetPositionAtOffset((1 * 4) - textLineSize);
                rtbSelectionTPStart = rtbSelectionTPend.GetPositionAtOffset(1);
              }
            }
            rtb.Selection.Select(rtbSelectionTPend, rtbSelectionTPStart);
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(locker);
      }
      // Marked handled so the RichTextBox does not also apply the key; the edit was already made
      // through Selection.Text.
      args.Handled = true;
    }

    /// <summary>
    /// Creates the blink timer on the first press and re-enables it on every press, which undoes
    /// the stop from mouse-up after a drag.
    /// </summary>
    private void HexTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      RichTextBox rtb = this.HexTextBox;
      TextPointer lastTP = rtb.Selection.Start;
      TextPointer nextTP = rtb.Selection.End;

      rtb.SelectionBrush = (System.Windows.Media.Brush)this.FindResource("SelectColor");
      if (!OnceFlag)
      {
        OnceFlag = true;
        ThreadExport();
      }
      t.Enabled = true;
    }

    System.Timers.Timer t;
    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread every 500 ms until it is disabled
    /// or stopped, so the callback has to marshal to the UI thread.
    /// </summary>
    public void ThreadExport()
    {
      t = new System.Timers.Timer(500);
      t.Elapsed += new ElapsedEventHandler(InsertHightFlash);
      t.AutoReset = true;
      t.Enabled = true;
    }

    private bool toggleFlag = false;
    /// <summary>
    /// Each tick collapses the selection to one non-blank character and toggles the selection brush
    /// between black and white, which gives a one-second blink cycle.
    /// </summary>
    public void InsertHightFlash(object source, ElapsedEventArgs e)
    {
      // Application.Current is null during shutdown, when there is no dispatcher left to invoke
      // on.
      if (Application.Current == null) //if we exit app, stop here
      {
        return;
      }
      Application.Current.Dispatcher.Invoke(new Action(() =>
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(locker, ref lockTaken);

          RichTextBox rtb = this.HexTextBox;
          TextPointer lastTP = rtb.Selection.Start;
          TextPointer nextTP = rtb.Selection.End;

          // While the button is held, the tick is skipped so that a drag selection in progress is
          // not collapsed.
          if (Mouse.LeftButton == MouseButtonState.Pressed) //一但口壓著就不做閃爍狀態
          {
            return;
          }
          if (lastTP.GetOffsetToPosition(rtb.Document.ContentEnd) == 0)
          {
            return;
          }
          // Uses the same forward walk past blanks as the key handler, so the blinking caret
          // always sits on a hex digit.
          nextTP = lastTP.GetPositionAtOffset(1, LogicalDirection.Backward);
          rtb.Selection.Select(lastTP, nextTP);

          while ((rtb.Selection.Text == "" || rtb.Selection.Text == " " ||
                  rtb.Selection.Text == "\r" || rtb.Selection.Text == "\n" || rtb.Selection.Text == "\r\n" || rtb.Selection.IsEmpty
              || rtb.Selection.Text == null) && nextTP.GetOffsetToPosition(rtb.Document.ContentEnd) != 0)
          {
            lastTP = nextTP;
            nextTP = lastTP.GetPositionAtOffset(1, LogicalDirection.Backward);
            rtb.Selection.Select(lastTP, nextTP);
          }

          if (toggleFlag == false)
          {
            rtb.SelectionBrush = System.Windows.Media.Brushes.Black;
            toggleFlag = true;
          }
          else
          {
            rtb.SelectionBrush = System.Windows.Media.Brushes.White;
            toggleFlag = false;
          }
          // When enabled, the blink also keeps the position display up to date with the caret.
          if (IsShowPostion == true)
          {
            GetPositionIn(rtb, lastTP);
          }
        } 
        finally
        {
          if (lockTaken)
            Monitor.Exit(locker);
        } 


      }), null);
    }
    /// <summary>
    /// OnceFlag guarantees the timer exists. A selection longer than one symbol stops the blinking,
    /// because the next tick would otherwise shrink it to one character.
    /// </summary>
    private void HexTextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (OnceFlag)
      {
        RichTextBox rtb = this.HexTextBox;
        TextPointer lastTP = rtb.Selection.Start;
        TextPointer nextTP = rtb.Selection.End;
        rtb.SelectionBrush = (System.Windows.Media.Brush)this.FindResource("SelectColor");
        if (lastTP.GetOffsetToPosition(nextTP) > 1)
        {
          t.Enabled = false;
        }
      }
    }

    /// <summary>
    /// Marks drops as handled so that dragged content cannot be put into the hex text.
    /// </summary>
    private void HexTextBox_PreviewDrop(object sender, DragEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// Stops the blink timer so its ticks stop while the control is unloaded; the next mouse press
    /// enables it again.
    /// </summary>
    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      if (t != null)
      {
        t.Stop();
      }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }
  }
}
