/*
 * Displays a byte array as a scrolling grid of editable hex digits, eight units per row, where a
 * unit is one byte when IsByte is true or a two-byte pair drawn with its higher-indexed byte first
 * when it is false. Each byte becomes two BaseHalfByte elements (high and low nibble) that share
 * one ByteData, placed in one horizontal StackPanel per row inside hexDataStackPanel, while
 * hexAddrBlock holds one address line per row. The scroll bar value is the first visible row, and
 * changes to data, mode, visible line count or scroll position end in updataAddr, which rebuilds
 * every row. Changes to the lock and color range lists or to HexDataColor only repaint rows that
 * are already built. A cursor kept in _ByteHelper (array index plus nibble) is moved by clicks and
 * keys, writes hex keys straight into ByteDataArray, and blinks through a thread-pool timer that
 * calls back onto the dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Media.TextFormatting;
using System.Collections.ObjectModel;

namespace Syvadex.Controls
{
    public partial class HexEditorEx : UserControl
    {
        /// <summary>
        /// Replacing the array runs ByteDataArrayPropertyChanged, which recounts rows, resets the
        /// scroll range and rebuilds the view; key edits write into the same array object, so they
        /// raise no change here.
        /// </summary>
        public static readonly DependencyProperty ByteDataArrayProperty = DependencyProperty.Register("ByteDataArray", typeof(byte[]), typeof(HexEditorEx),
   new PropertyMetadata(ByteDataArrayPropertyChanged));
        /// <summary>
        /// True shows eight single bytes per row; false shows eight pairs, so a row covers 16 array
        /// entries and each address counts pairs, not bytes.
        /// </summary>
        public static readonly DependencyProperty IsByteProperty = DependencyProperty.Register("IsByte", typeof(bool), typeof(HexEditorEx),
    new PropertyMetadata(false, ByteDataArrayPropertyChanged));
        /// <summary>
        /// Defaults to true, so hex keys change nothing until a caller turns it off; cursor
        /// movement and scrolling still work.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(HexEditorEx),
    new PropertyMetadata(true));
        /// <summary>
        /// Foreground for digits outside any custom color range; a new value recolors the built
        /// rows without rebuilding them.
        /// </summary>
        public static readonly DependencyProperty HexDataColorProperty = DependencyProperty.Register("HexDataColor", typeof(Brush), typeof(HexEditorEx),
   new PropertyMetadata(Brushes.Blue,OnHexDataColorChanged));
        /// <summary>
        /// Added to each row's displayed address and subtracted again when an address is parsed
        /// back; it has no change callback, so a new value appears at the next rebuild.
        /// </summary>
        public static readonly DependencyProperty StartAddressProperty = DependencyProperty.Register("StartAddress", typeof(uint), typeof(HexEditorEx),
    new PropertyMetadata((uint)0));
        /// <summary>
        /// Within this control it blocks hex-key edits the same way IsReadOnly does.
        /// </summary>
        public static readonly DependencyProperty IsHideDataProperty = DependencyProperty.Register("IsHideData", typeof(bool), typeof(HexEditorEx),
    new PropertyMetadata(false));
        /// <summary>
        /// Inclusive index ranges that refuse hex-key edits and are drawn in the lock state;
        /// replacing the list or changing its items repaints the visible rows.
        /// </summary>
        public static readonly DependencyProperty LockRangeListProperty = DependencyProperty.Register("LockRangeList", typeof(ObservableCollection<DataSection>), typeof(HexEditorEx),
    new PropertyMetadata(OnLockRangeListItemsSourcePropertyChanged));
        /// <summary>
        /// Inclusive index ranges whose digits take the range's Color instead of HexDataColor; the
        /// first range found that covers an index decides its color.
        /// </summary>
        public static readonly DependencyProperty CustomizeColorRangeListProperty = DependencyProperty.Register("CustomizeColorRangeList", typeof(ObservableCollection<DataSection>), typeof(HexEditorEx),
new PropertyMetadata(OnCustomizeColorRangeListItemsSourcePropertyChanged));
        public byte[] ByteDataArray
        {
            get { return (byte[])GetValue(ByteDataArrayProperty); }
            set { SetValue(ByteDataArrayProperty, value); }
        }
        public bool IsByte
        {
            get { return (bool)GetValue(IsByteProperty); }
            set { SetValue(IsByteProperty, value); }
        }
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        public Brush HexDataColor
        {
            get { return (Brush)GetValue(HexDataColorProperty); }
            set { SetValue(HexDataColorProperty, value); }
        }
        public uint StartAddress
        {
            get { return (uint)GetValue(StartAddressProperty); }
            set { SetValue(StartAddressProperty, value); }
        }
        public bool IsHideData
        {
            get { return (bool)GetValue(IsHideDataProperty); }
            set { SetValue(IsHideDataProperty, value); }
        }
        public ObservableCollection<DataSection> LockRangeList
        {
            get { return (ObservableCollection<DataSection>)GetValue(LockRangeListProperty); }
            set { SetValue(LockRangeListProperty, value); }
        }
        public ObservableCollection<DataSection> CustomizeColorRangeList
        {
            get { return (ObservableCollection<DataSection>)GetValue(CustomizeColorRangeListProperty); }
            set { SetValue(CustomizeColorRangeListProperty, value); }
        }
        /// <summary>
        /// Shared by both range-list properties: the name picks which item handler to move and
        /// which repaint to run. The repaint reads the property, which already holds the new list.
        /// The handler is removed from the old collection and added to the new one, so item changes
        /// on a replaced list stop reaching this control, and setting null simply stops listening.
        /// </summary>
        private static void ItemsSourcePropertyChanged(string name, DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var hei = o as HexEditorEx;
            if (hei == null)
            {
                return;
            }
            var oldv = e.OldValue != null ? (ObservableCollection<DataSection>)e.OldValue : null;
            var newv = e.NewValue != null ? (ObservableCollection<DataSection>)e.NewValue : null;
            System.Collections.Specialized.NotifyCollectionChangedEventHandler handle = null;
            if (name == "LockRangeList")
            {
                handle = hei.OnLockRangeListItemsChanged;
                hei.updataLock();
            }
            else if (name == "CustomizeColorRangeList")
            {
                handle = hei.OnCustomizeColorRangeListItemsChanged;
                hei.updataHexColor();
            }
            if (handle != null)
            {
                if (oldv != null)
                {
                    oldv.CollectionChanged -= handle;
                }
                if (newv != null)
                {
                    newv.CollectionChanged += handle;
                }
            }
        }
        private static void OnLockRangeListItemsSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ItemsSourcePropertyChanged("LockRangeList", o, e);
        }
        /// <summary>
        /// Item changes repaint lock marks only when IsNeedUpdataUI judges them relevant to what is
        /// on screen.
        /// </summary>
        private void OnLockRangeListItemsChanged(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (IsNeedUpdataUI(e))
            {
                updataLock();
            }
        }
        /// <summary>
        /// Gives the inclusive range of array indices the current rows cover, with the end clamped
        /// to the last index. Pair mode example, scroll value 3 and 10 rows: start 3*8*2 = 48,
        /// count 160, end 207, or Length-1 if the array is shorter. Returns false and leaves both
        /// at -1 when there is no data, no rows or no room for a line.
        /// </summary>
        private bool GetCurrentShowInUIRange(out int startIndex, out int endIndex)
        {
            bool isok = false;
            startIndex = -1;
            endIndex = -1;
            //当前正在显示内容的时候
            if (ByteDataArray != null && AllLines > 0 && ShowLines > 0 && scrollBar.Value >= 0)
            {
                int curLine = (int)scrollBar.Value;
                startIndex = curLine * 8;
                int num = ShowLines * 8;
                if (!IsByte)
                {
                    startIndex = startIndex * 2;
                    num *= 2;
                }
                int xx = startIndex + num - 1;
                endIndex = ByteDataArray.Length > xx ? xx : ByteDataArray.Length - 1;
                isok = true;
            }
            return isok;
        }
        private static void OnCustomizeColorRangeListItemsSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ItemsSourcePropertyChanged("CustomizeColorRangeList", o, e);
        }
        /// <summary>
        /// 是否需要更新界面扇区范围改变的地方
        /// </summary>
        private bool IsNeedUpdataUI(NotifyCollectionChangedEventArgs e)
        {
            // Scans added items first and then removed ones, stopping at the first DataSection
            // whose range overlaps the visible indices, so a replaced item counts if either its
            // old or its new range is on screen. Items that are not DataSection are skipped, and a
            // null argument gives false.
            bool isok = false;
            if (e != null)
            {
                int startIndex, endIndex;
                //1 当前是否在显示内容
                bool isshow = GetCurrentShowInUIRange(out startIndex, out endIndex);
                //2新的区域和显示区域有交集
                int num = 0;
                // Either list can be null depending on the action, for example NewItems on a
                // removal.
                var list = new IList[] { e.NewItems, e.OldItems };
                for (int i = 0; i < list.Length; i++)
                {
                    var il = list[i];
                    if (il != null)
                    {
                        foreach (var o in il)
                        {
                            if (o != null && o is DataSection)
                            {
                                var ds = o as DataSection;
                                //有交集
                                if (ds.StartIndex <= endIndex && ds.EndIndex >= startIndex)
                                {
                                    num++;
                                    break;
                                }
                            }
                        }
                    }
                    if (num > 0)
                    {
                        break;
                    }
                }
                // This returns true when nothing is shown, when the list was cleared (a reset
                // names no ranges), or when an added or removed range overlaps the visible
                // bytes. Changes that lie entirely off-screen skip the redraw.
                isok = !isshow || (num > 0) || e.Action == NotifyCollectionChangedAction.Reset;//正在显示内容且无交集的返回
            }
            return isok;
        }
        /// <summary>
        /// Same filter as the lock list, but only foreground colors are refreshed.
        /// </summary>
        private void OnCustomizeColorRangeListItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (IsNeedUpdataUI(e))
            {
                updataHexColor();
            }
        }
        /// <summary>
        /// A new default color repaints the built rows without rebuilding them.
        /// </summary>
        private static void OnHexDataColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var hei = o as HexEditorEx;
            if (hei == null)
            {
                return;
            }
            hei.updataHexColor();
        }
    /// <summary>
    /// Runs for both ByteDataArray and IsByte changes. Rows are the length divided by the row
    /// width, rounded up: 37 bytes in pair mode give 37/16 = 2 plus one for the 5 left over, so 3.
    /// The scroll maximum is the number of rows that do not fit, or 0 when all fit.
    /// </summary>
    private static void ByteDataArrayPropertyChanged(DependencyObject inDO, DependencyPropertyChangedEventArgs e)
    {
      HexEditorEx hei = inDO as HexEditorEx;
      if (hei == null)
      {
        return;
      }

      // Resetting first means a null array leaves 0 rows and therefore a zero scroll maximum.
      hei.AllLines = 0;
      if (hei.ByteDataArray != null)
      {//数据刷新
        int oneLineNum = hei.IsByte ? 8 : 16;
        hei.AllLines = hei.ByteDataArray.Length / oneLineNum;
        if (hei.ByteDataArray.Length % oneLineNum > 0)
        {
          hei.AllLines++;
        }
      }

      int max = 0;
      if (hei.ShowLines > 0 && hei.AllLines > 0 && hei.AllLines > hei.ShowLines)
      {
        max = hei.AllLines - hei.ShowLines;
      }
      // The handler is detached while range and value are adjusted so clamping the value does not
      // start a rebuild of its own; updataAddr at the end redraws once with the final value.
      hei.scrollBar.ValueChanged -= hei.scrollBar_ValueChanged;
      if (hei.scrollBar.Maximum != max)
      {
        hei.scrollBar.Maximum = max;
        if (hei.scrollBar.Value < 0)
        {
          hei.scrollBar.Value = 0;
        }
        else if (hei.scrollBar.Value > max)
        {
          hei.scrollBar.Value = max;
        }
      }
      // Hidden, not Collapsed, so the bar keeps its layout space when there is nothing to scroll.
      hei.scrollBar.Visibility = hei.scrollBar.Maximum > hei.scrollBar.Minimum ? Visibility.Visible : Visibility.Hidden;
      hei.scrollBar.ValueChanged += hei.scrollBar_ValueChanged;
      hei.updataAddr();
    }

        /// <summary>
        /// Rows that fit in hexAddrBlock's height, as counted by GetTextLinesCount; 0 until the
        /// control is loaded or sized.
        /// </summary>
        private int ShowLines;
        /// <summary>
        /// Rows the whole array needs at the current row width, rounded up.
        /// </summary>
        private int AllLines;
        /// <summary>
        /// Drives the cursor blink; created on focus, paused during repaints and disposed on
        /// unload.
        /// </summary>
        private System.Threading.Timer TimerForHightFlash;
        /// <summary>
        /// Cursor state: Position is an array index, negative meaning no cursor, and IsHighHalf
        /// picks the nibble; drawing, keys, clicks and the blink timer all read it.
        /// </summary>
        public readonly ByteHelper _ByteHelper = new ByteHelper();
        /// <summary>
        /// The input method is turned off so key presses reach the key handler as plain keys
        /// instead of composed text. The scroll bar's visibility is set from whatever range it
        /// starts with.
        /// </summary>
        public HexEditorEx()
        {
            InitializeComponent();
            InputMethod.SetIsInputMethodEnabled(this, false);
            SizeChanged += this.HexEditorEx_SizeChanged;
            scrollBar.ValueChanged += this.scrollBar_ValueChanged;
            scrollBar.Visibility = scrollBar.Maximum > scrollBar.Minimum ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// Looks up one index in the pre-filtered range arrays. isLock is only ever set to true and
        /// customizeColor only replaced, so callers pass in the defaults (false and HexDataColor).
        /// Only the first color range covering the index is used; if its Color is null the default
        /// stays even when a later range has a color.
        /// </summary>
        private void CheckSection(int index, DataSection[] lockList, DataSection[] customizeList, ref bool isLock, ref Brush customizeColor)
        {
            if (lockList != null && lockList.Length > 0)
            {
                int lockIndex = Array.FindIndex(lockList, data => (index >= data.StartIndex && index <= data.EndIndex));
                if (lockIndex >= 0)
                {
                    isLock = true;
                }
            }
            if (customizeList != null && customizeList.Length > 0)
            {
                var data = Array.Find(customizeList, da => (index >= da.StartIndex && index <= da.EndIndex));
                if (data != null && data.Color != null)
                {
                    customizeColor = data.Color;
                }
            }
        }
        /// <summary>
        /// Rewrites an existing high/low element pair to show another byte. It acts only when both
        /// halves refer to the same ByteData object, which is updated in place and so seen by both.
        /// Lock state and color are recomputed as in AddByte, and the cursor nibble gets the gray
        /// background.
        /// </summary>
        private void RecycleByte(byte d, int index, BaseHalfByte high, BaseHalfByte low, DataSection[] lockList = null, DataSection[] customizeList = null)
        {
            if (high != null && high.Data != null && low != null && low.Data != null && high.Data.GetHashCode() == low.Data.GetHashCode())
            {
                //回收ByteData
                var byteData = high.Data;
                byteData.Index = index;
                byteData.Data = d;
                Brush charColor = HexDataColor;
                bool isLock = false;
                CheckSection(index, lockList, customizeList, ref isLock, ref charColor);
                byteData.IsLock = isLock;
                bool curPos = _ByteHelper.Position >= 0 && _ByteHelper.Position == index;
                high.IsHighHalf = true;
                if (curPos && _ByteHelper.IsHighHalf)
                {
                    high.Background = Brushes.Gray;
                }
                high.Foreground = charColor;
                high.UpdateText();//必须更新下
                low.IsHighHalf = false;
                if (curPos && !_ByteHelper.IsHighHalf)
                {
                    low.Background = Brushes.Gray;
                }
                low.Foreground = charColor;
                low.UpdateText();
            }
        }
        /// <summary>
        /// Creates one ByteData and, when a row panel is given, appends its two nibble elements,
        /// high first then low. Both elements hold the same ByteData, so a change made through one
        /// shows in both. The nibble under the cursor starts gray. The ByteData is returned so the
        /// caller can attach the following separator to it.
        /// </summary>
        private ByteData AddByte(byte d, int index, StackPanel sp, int row, int col, DataSection[] lockList = null, DataSection[] customizeList = null)
        {
            //analyse
            ByteData newByte = new ByteData(d, index);
            Brush charColor = HexDataColor;
            bool isLock = false;
            CheckSection(index, lockList, customizeList, ref isLock, ref charColor);
            newByte.IsLock = isLock;
            //panel
            if (sp != null)
            {
                bool curPos = _ByteHelper.Position >= 0 && _ByteHelper.Position == index;
                var hb = new BaseHalfByte(this);
                hb.IsHighHalf = true;
                if (curPos && _ByteHelper.IsHighHalf)
                {
                    hb.Background = Brushes.Gray;
                }
                hb.Foreground = charColor;
                hb.Data = newByte;
                sp.Children.Add(hb);
                hb = new BaseHalfByte(this);
                hb.IsHighHalf = false;
                if (curPos && !_ByteHelper.IsHighHalf)
                {
                    hb.Background = Brushes.Gray;
                }
                hb.Foreground = charColor;
                hb.Data = newByte;
                sp.Children.Add(hb);
            }
            return newByte;
        }
        /// <summary>
        /// A separator element between units. It points at the byte drawn just before it, so a
        /// click on the gap lands on that byte (see ClickHalfByte); the lock pass skips it and the
        /// color pass gives it HexDataColor because isSpace is set.
        /// </summary>
        private void AddBlank(StackPanel sp, ByteData lastByte, int row, int col)
        {
            if (sp != null)
            {
                var hb = new BaseHalfByte(this);
                hb.isSpace = true;
                hb.Data = lastByte;
                sp.Children.Add(hb);
            }
        }
        /// <summary>
        /// 回收最下面一行数据
        /// 滚动条滚动最下面
        /// </summary>
        private bool IsCanRecycleOldHalfByte(ref int oldStartIndex)
        {
            // Checks that the panel holds exactly ShowLines rows, that there is more data than
            // fits, and that the last row is full, then recovers the first visible array index
            // from the first address in hexAddrBlock. Example: text starting "0010:" with
            // StartAddress 0 in pair mode gives 16 pairs, so index 32. Returns false if a check
            // fails or the address does not parse.
            int value = (int)scrollBar.Value;
            if (ByteDataArray != null && ShowLines > 0 && AllLines > ShowLines && value >= 0 && AllLines > value && hexDataStackPanel.Children.Count == ShowLines)
            {
                var obj = hexDataStackPanel.Children[hexDataStackPanel.Children.Count - 1];
                if (obj != null && obj is StackPanel)
                {//回收最下面行的数字
                    StackPanel lastSP = obj as StackPanel;
                    int count = lastSP.Children.Count;
                    if (count > 0)
                    {
                        // Per unit there are two nibbles plus a separator in byte mode, four
                        // nibbles plus a separator in pair mode, and the row's last unit has no
                        // separator, giving 23 or 39 children.
                        int max = (8 * (IsByte ? 3 : 5) - 1);//一行
                        if (count == max)
                        {
                            //读取首index再CalcuData
                            int start = (value + ShowLines) * 8;//01-1f,最后的 f
                            if (!IsByte)
                            {
                                start *= 2;
                            }
                            // start is now the last array index of the last visible row; byte mode
                            // with scroll value 2 and 10 rows gives 96 - 1 = 95.
                            start--;
                            if (ByteDataArray.Length > start && !String.IsNullOrEmpty(hexAddrBlock.Text))
                            {
                                var sStart = hexAddrBlock.Text.Substring(0, hexAddrBlock.Text.IndexOf(":"));
                                try
                                {
                                    uint hex = Convert.ToUInt32(sStart, 16);
                                    // Removes the StartAddress offset; in pair mode the address
                                    // counts pairs, so it is doubled below to get an array index.
                                    hex -= StartAddress;
                                    oldStartIndex = (int)hex;
                                    if (!IsByte)
                                    {
                                        oldStartIndex = oldStartIndex * 2;
                                    }
                                    return true;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.StackTrace);
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Rebuilds every visible row: clears the panel, then for each row appends its address to
        /// the text and builds a StackPanel of nibble and separator elements, stopping when the
        /// array runs out. When there is no data, no rows or the scroll value is out of range, the
        /// address text is cleared instead. The blink timer is paused for the rebuild and restarted
        /// with a one-second delay; this call does not create it.
        /// </summary>
        private void updataAddr()
        {
            PauseTimer();
            if (hexDataStackPanel.Children.Count > 0)
            {
                hexDataStackPanel.Children.Clear();
            }
            if (ByteDataArray != null && ShowLines > 0 && scrollBar.Value >= scrollBar.Minimum && scrollBar.Value <= scrollBar.Maximum)
            {
                int curLine = (int)scrollBar.Value;
                int start = curLine * 8;
                if (!IsByte)
                {
                    start *= 2;
                }
                int i = start;
                // Address width is the hex digit count of the array length, at least 4: a
                // 74565-byte array (0x12345) gives format X5, so address 16 prints as 00010.
                int maxLen = ByteDataArray.Length.ToString("X").Length;
                if (maxLen < 4)
                {
                    maxLen = 4;
                }
                string formatX = string.Format("X{0}", maxLen);
                string my_Data = "";
                //获取当前窗口显示的锁定扇区
                var ilist = GetSectionInCurrentView(LockRangeList);
                // Ranges are filtered to the visible indices once per rebuild, and an empty result
                // stays null so CheckSection skips the search.
                DataSection[] lockList = null;
                if (ilist != null && ilist.Count > 0)
                {
                    lockList = ilist.ToArray();
                }
                ilist = GetSectionInCurrentView(CustomizeColorRangeList);
                DataSection[] customizeList = null;
                if (ilist != null && ilist.Count > 0)
                {
                    customizeList = ilist.ToArray();
                }
                for (int row = 0; row < ShowLines; ++row)
                {
                    // Stops once the array is used up, so the last screen can hold fewer than
                    // ShowLines rows.
                    if (ByteDataArray.Length <= i)
                    {
                        break;
                    }
                    if (my_Data.Length > 0)
                    {
                        my_Data += "\n";
                    }
                    // In pair mode the address counts pairs: index 32 with StartAddress 0 prints
                    // as 0010 at width 4.
                    uint address = StartAddress + (uint)(IsByte ? i : i / 2);
                    my_Data += string.Format("{0}:", address.ToString(formatX));
                    var sp = new StackPanel();
                    sp.Orientation = Orientation.Horizontal;
                    for (int j = 0; j < 8; ++j)
                    {
                        int column = 0;
                        // A pair needs both of its bytes, so in pair mode a final unpaired byte is
                        // not drawn.
                        if (ByteDataArray.Length <= (IsByte ? i : i + 1))
                        {
                            break;
                        }
                        ByteData lastByte = null;
                        if (IsByte)
                        {//字节
                            lastByte = AddByte(ByteDataArray[i], i, sp, row, column++, lockList, customizeList);
                            i++;
                        }
                        else
                        {//大端模式,地位在后
                            // Byte i+1 is drawn first and byte i second; lastByte is byte i, the
                            // one next to the separator that follows.
                            AddByte(ByteDataArray[i + 1], i + 1, sp, row, column++, lockList, customizeList);
                            lastByte = AddByte(ByteDataArray[i], i, sp, row, column++, lockList, customizeList);
                            i += 2;
                        }
                        // No separator after the eighth unit or after the array's last byte, which
                        // is why a full row has one child fewer than eight whole units.
                        if (j < 7 && ByteDataArray.Length > i)
                        {
                            AddBlank(sp, lastByte, row, column++);
                        }
                    }
                    // An empty row arises in pair mode when a single unpaired byte remains; it is
                    // not added.
                    if (sp.Children.Count <= 0)
                    {
                        break;
                    }
                    hexDataStackPanel.Children.Add(sp);
                }
                hexAddrBlock.Text = my_Data;
            }
            else if (!String.IsNullOrEmpty(hexAddrBlock.Text))
            {
                hexAddrBlock.Text = "";
            }
            RunTimer(1000);
        }
        /// <summary>
        /// A due time of -1 stops further ticks without disposing the timer, so RunTimer can
        /// restart it later.
        /// </summary>
        private void PauseTimer()
        {
            if (TimerForHightFlash != null)
            {
                try
                {
                    TimerForHightFlash.Change(-1, 1000);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Restarts an existing timer after dueTime milliseconds with a one-second period; a
        /// missing timer is created only when noTimeThenNew is true, as the focus handler passes.
        /// Exceptions are written to the console instead of propagating.
        /// </summary>
        private void RunTimer(int dueTime, bool noTimeThenNew = false)
        {
            try
            {
                if (TimerForHightFlash != null)
                {
                    TimerForHightFlash.Change(dueTime, 1000);
                }
                else if (noTimeThenNew)
                {
                    TimerForHightFlash = new System.Threading.Timer(TimeCallback, this, dueTime, 1000);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }
        /// <summary>
        /// Repaints the foreground of built elements without rebuilding: each non-separator element
        /// takes its range color or HexDataColor, and separators take HexDataColor. Does nothing
        /// when no rows exist. The last matched range is kept and reused while the following
        /// indices stay inside it, so a run of bytes in one range needs one search; Foreground is
        /// assigned only when the brush object differs.
        /// </summary>
        private void updataHexColor()
        {
            if (hexDataStackPanel.Children.Count > 0)
            {
                PauseTimer();
                var ilist = GetSectionInCurrentView(CustomizeColorRangeList);
                DataSection[] cutomizeListArray = null;
                if (ilist != null && ilist.Count > 0)
                {
                    cutomizeListArray = ilist.ToArray();
                }
                DataSection lastSect = null;
                for (int i = 0; i < hexDataStackPanel.Children.Count; ++i)
                {
                    var obj = hexDataStackPanel.Children[i];
                    if (obj != null && obj is StackPanel)
                    {
                        StackPanel sp = obj as StackPanel;
                        Brush charColor;
                        if (sp.Children.Count > 0)
                        {
                            for (int j = 0; j < sp.Children.Count; ++j)
                            {
                                obj = sp.Children[j];
                                if (obj != null && obj is BaseHalfByte)
                                {
                                    BaseHalfByte bhb = obj as BaseHalfByte;
                                    charColor = HexDataColor;
                                    if (!bhb.isSpace && bhb.Data != null)
                                    {
                                        // A search runs only when the index leaves the cached
                                        // range; a failed search sets lastSect to null.
                                        if (lastSect == null || bhb.Data.Index < lastSect.StartIndex || bhb.Data.Index > lastSect.EndIndex)
                                        {
                                            //查找
                                            if (cutomizeListArray != null)
                                                lastSect = Array.Find<DataSection>(cutomizeListArray, data => (bhb.Data.Index >= data.StartIndex && bhb.Data.Index <= data.EndIndex));
                                        }
                                        if (lastSect != null && lastSect.Color != null)
                                        {
                                            charColor = lastSect.Color;
                                        }
                                    }
                                    if (bhb.Foreground != charColor)
                                    {
                                        bhb.Foreground = charColor;
                                    }
                                }
                            }
                        }
                    }
                }
                RunTimer(1000);
            }
        }
        /// <summary>
        /// Returns the ranges that overlap the visible index window, computed as in
        /// GetCurrentShowInUIRange but without clamping the end to the array; the result is an
        /// empty list, not null, when there is nothing to show. The collection is copied to an
        /// array before filtering.
        /// </summary>
        private List<DataSection> GetSectionInCurrentView(ObservableCollection<DataSection> l)
        {
            var rlist = new List<DataSection>();
            //过滤扇区只有落在当前显示的范围内的才有效
            if (l != null && l.Count > 0 && ByteDataArray != null && ShowLines > 0 && AllLines > 0 && scrollBar.Value >= 0)
            {
                int startIndex = (int)scrollBar.Value * 8;
                int num = ShowLines * 8;
                if (!IsByte)
                {
                    startIndex *= 2;
                    num *= 2;
                }
                int endIndex = startIndex + num - 1;
                var r = Array.FindAll<DataSection>(l.ToArray(), data => (data.EndIndex >= startIndex && data.StartIndex <= endIndex));
                rlist.AddRange(r);
            }
            return rlist;
        }
        /// <summary>
        /// Repaints lock marks on built elements without rebuilding and uses the same last-range
        /// cache as updataHexColor. Only elements whose drawn state differs from the wanted one are
        /// touched: IsLock is set on their shared ByteData and UpdateLock is called. Returns before
        /// pausing the timer when there is no data.
        /// </summary>
        private void updataLock()
        {
            if (ByteDataArray == null)
            {
                return;
            }
            PauseTimer();
            var ilist = GetSectionInCurrentView(LockRangeList);
            DataSection[] listArray = null;
            if (ilist != null && ilist.Count > 0)
            {
                listArray = ilist.ToArray();
            }
            if (hexDataStackPanel.Children.Count > 0)
            {
                DataSection lastSect = null;
                for (int i = 0; i < hexDataStackPanel.Children.Count; ++i)
                {
                    var obj = hexDataStackPanel.Children[i];
                    if (obj != null && obj is StackPanel)
                    {
                        StackPanel sp = obj as StackPanel;
                        if (sp.Children.Count > 0)
                        {
                            for (int j = 0; j < sp.Children.Count; ++j)
                            {
                                obj = sp.Children[j];
                                if (obj != null && obj is BaseHalfByte)
                                {
                                    BaseHalfByte bhb = obj as BaseHalfByte;
                                    if (!bhb.isSpace && bhb.Data != null)
                                    {
                                        bool newValue = false;
                                        if (lastSect != null && bhb.Data.Index >= lastSect.StartIndex && bhb.Data.Index <= lastSect.EndIndex)
                                        {
                                            newValue = true;
                                        }
                                        else
                                        {
                                            if (listArray != null)
                                                lastSect = Array.Find<DataSection>(listArray, data => (bhb.Data.Index >= data.StartIndex && bhb.Data.Index <= data.EndIndex));
                                            newValue = (lastSect != null);
                                        }
                                        // A half drawn as locked shows "-", so its current text
                                        // tells whether it already looks locked.
                                        bool oldValue = (bhb._RealText == "-");
                                        if (oldValue != newValue)
                                        {
                                            bhb.Data.IsLock = newValue;
                                            bhb.UpdateLock();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            RunTimer(1000);
        }
        /// <summary>
        /// The address block gets an explicit height 5 below the control's so GetTextLinesCount
        /// measures the new size. Only a change in line count matters: 26 rows of data (0x1A) with
        /// 15 that fit give a scroll maximum of 11. ViewportSize is set to ShowLines so the thumb
        /// reflects how much of the data is shown.
        /// </summary>
        private void HexEditorEx_SizeChanged(object sender, SizeChangedEventArgs arg)
        {
            int oldLines = ShowLines;
            if (arg.HeightChanged)
            {//重新设置TextBlock的高度
                double newvalue = arg.NewSize.Height - 5;//偏移下
                if (newvalue > 0)
                {
                    hexAddrBlock.Height = newvalue;
                }
            }
            //总行数 1A // 可显示的行数 15
            //滚动条为行数 AB-15=v1
            int newLines = GetTextLinesCount(hexAddrBlock);
            if (oldLines != newLines)
            {
                if (newLines > 0)
                {//可显示字节增大,滚动条逆向移动
                    ShowLines = newLines;
                    int max = 0;
                    if (ByteDataArray != null && AllLines > ShowLines)
                    {
                        max = AllLines - ShowLines;
                    }
                    scrollBar.ViewportSize = ShowLines;
                    scrollBar.Maximum = max;//当滚动值改变时会自动刷新ui
                    // If the value is still within range it does not change and no ValueChanged
                    // fires, so the rebuild is called directly; otherwise setting the value to the
                    // new maximum fires ValueChanged, which rebuilds.
                    if (scrollBar.Value <= max)
                    {
                        updataAddr();
                    }
                    else if (scrollBar.Value < 0)
                    {
                        scrollBar.Value = 0;
                    }
                    else if (scrollBar.Value > max)
                    {
                        scrollBar.Value = max;
                    }
                    scrollBar.Visibility = scrollBar.Maximum > scrollBar.Minimum ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Every scroll position change rebuilds all rows.
        /// </summary>
        private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> arg)
        {
            updataAddr();
        }
        /// <summary>
        /// Takes the first line count from the block's actual height without rebuilding.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ShowLines = GetTextLinesCount(hexAddrBlock);
        }
        /// <summary>
        /// The timer is disposed and cleared; a later focus creates a new one.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (TimerForHightFlash != null)
            {
                TimerForHightFlash.Dispose();
                TimerForHightFlash = null;
            }
        }
        /// <summary>
        /// Scrolls one line per 40 units of wheel delta, at least one: a 120 notch moves 3 lines, a
        /// delta of 60 moves 1. A positive delta moves toward the top, and targets past either end
        /// clamp to that end. The event is marked handled only when there is something to scroll.
        /// </summary>
        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs arg)
        {
            if (ByteDataArray == null || ShowLines <= 0 || AllLines <= 0 || AllLines <= ShowLines)
            {
                return;
            }
            if (arg.Delta != 0)
            {//响应鼠标滚轮,delta分为正负值
                bool isdown = arg.Delta > 0;
                int dis = isdown ? -1 : 1;
                int multi = Math.Abs(arg.Delta) / 40;
                if (multi > 1)
                {
                    dis *= multi;
                }
                double newValue = scrollBar.Value + dis;
                if (newValue >= scrollBar.Minimum && newValue <= scrollBar.Maximum)
                {
                    scrollBar.Value = newValue;
                }
                else
                {
                    scrollBar.Value = isdown ? scrollBar.Minimum : scrollBar.Maximum;
                }
            }
            arg.Handled = true;
        }
        /// <summary>
        /// Whole text lines that fit: an explicit Height is preferred, else ActualHeight; a height
        /// of 300 with a line height of 16 gives floor(18.75) = 18.
        /// </summary>
        public static int GetTextLinesCount(TextBlock tb)
        {
            double one = BaseHalfByte._FormattedText.Height;
            double h = (double.IsNaN(tb.Height) || double.IsInfinity(tb.Height)) ? tb.ActualHeight : tb.Height;
            int count = (int)Math.Floor(h / one);
            return count;
        }
        /// <summary>
        /// 上下左右，移动
        ///上下左右对重或顺序，不响应
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled first, even those that end up doing nothing. Hex keys
            // write the nibble under the cursor and then advance like Right; arrows move the
            // cursor, or scroll one line when there is no cursor; Page Up, Page Down, Home and End
            // only scroll. The highlight is moved directly when the target nibble is on screen,
            // otherwise by scrolling, whose rebuild draws it gray.
            e.Handled = true;
            if (ByteDataArray == null)
            {
                return;
            }
            if (KeyValidator.IsIgnoredKey(e.Key))
            {
                return;
            }
            bool ishex = KeyValidator.IsHexKey(e.Key);
            bool isArrow = KeyValidator.IsArrowKey(e.Key);
            if (ishex || isArrow)
            {//16进制和上下左右的按键
                //16进制是需要更改值
                if (ishex)
                {
                    //read only
                    if (IsReadOnly || IsHideData)
                    {
                        return;
                    }
                }
                // A negative or out-of-range cursor falls through to the scroll-only arrow branch;
                // for a valid cursor, LookUp below returns null when its byte is scrolled out of
                // view.
                if (_ByteHelper.Position >= 0 && ByteDataArray.Length > _ByteHelper.Position)
                {
                    //当前所指向的16进制位置
                    BaseHalfByte curHalfByte = LookUp(_ByteHelper.Position, _ByteHelper.IsHighHalf);
                    if (ishex)
                    {
                        if (LockRangeList != null && LockRangeList.Count > 0)
                        {
                            // The whole LockRangeList is checked, not just the visible part,
                            // because the cursor may be off screen.
                            int lockIndex = Array.FindIndex(LockRangeList.ToArray(), d => (_ByteHelper.Position >= d.StartIndex && _ByteHelper.Position <= d.EndIndex));
                            if (lockIndex >= 0)
                            {
                                return;
                            }
                        }
                        bool needUpdata = curHalfByte != null && curHalfByte.Data != null;
                        // When the nibble is off screen a temporary ByteData built from the array
                        // still carries the edit into ByteDataArray.
                        ByteData bData = needUpdata ? curHalfByte.Data : new ByteData(ByteDataArray[_ByteHelper.Position], _ByteHelper.Position);
                        if (bData != null)
                        {
                            string keyString = e.Key.ToString();
                            // Text holds two characters, high nibble first; the write is skipped
                            // when the key's name equals the character already shown.
                            if (bData.Text[_ByteHelper.IsHighHalf ? 0 : 1].ToString() != keyString)
                            {
                                bData.SetHalfByte(KeyValidator.GetHexFromKey(e.Key), _ByteHelper.IsHighHalf);
                                // The array is changed in place, so no property-changed callback
                                // runs; only the on-screen element is refreshed.
                                ByteDataArray[_ByteHelper.Position] = bData.Data;
                                if (needUpdata)
                                {
                                    curHalfByte.UpdateText();
                                }
                            }
                        }
                    }
                    // Typing a hex digit advances the cursor the same way Right does.
                    bool nextHalfByte = (ishex || KeyValidator.IsRightKey(e.Key));
                    int oneLineNum = IsByte ? 8 : 16;
                    if (nextHalfByte)
                    {//右移
                        if (_ByteHelper.IsHighHalf)
                        {//高半字节,需要移动到低半字节
                            _ByteHelper.IsHighHalf = false;
                        }
                        else
                        {
                            if (IsByte)
                            {//byte显示,len=1,0移不了,len=2时,0要移动到 1
                                if (ByteDataArray.Length - 1 > _ByteHelper.Position)
                                {
                                    _ByteHelper.IsHighHalf = true;
                                    _ByteHelper.Position += 1;
                                }
                            }
                            else
                            {//索引移动原则 -> [01]high=0x00,low=0x00,[+3是移动到下4byte的high]
                                // On screen a pair shows byte i+1 and then byte i. From the low
                                // nibble of an odd index (left byte) the cursor moves to the even
                                // index just below it; from an even index (right byte) it jumps to
                                // the next pair's left byte at +3, e.g. 4 to 7. Length-2 is the
                                // last pair's right byte, where the cursor stays.
                                if (_ByteHelper.Position != ByteDataArray.Length - 2 && ByteDataArray.Length > _ByteHelper.Position)
                                {
                                    int next = -1;
                                    if (_ByteHelper.Position % 2 == 0)
                                    {
                                        next = _ByteHelper.Position + 3;
                                    }
                                    else
                                    {
                                        next = _ByteHelper.Position - 1;
                                    }
                                    if (next >= 0)
                                    {
                                        _ByteHelper.IsHighHalf = true;
                                        _ByteHelper.Position = next;
                                    }
                                }
                            }
                        }
                    }
                    else if (KeyValidator.IsLeftKey(e.Key))
                    {//左移
                        if (_ByteHelper.IsHighHalf)
                        {//高位到地位
                            if (IsByte)
                            {
                                if (_ByteHelper.Position >= 1)
                                {
                                    _ByteHelper.IsHighHalf = false;
                                    _ByteHelper.Position -= 1;
                                }
                            }
                            else
                            {
                                // Mirror of the right move, landing on a low nibble: an even index
                                // (right byte) goes to its left neighbour at +1, an odd index
                                // (left byte) to the previous pair's right byte at -3, e.g. 5 to
                                // 2. Index 1 is the first pair's left byte and stays put.
                                if (_ByteHelper.Position != 1 && _ByteHelper.Position >= 0)
                                {
                                    int next = -1;
                                    if (_ByteHelper.Position % 2 == 0)
                                    {
                                        next = _ByteHelper.Position + 1;
                                    }
                                    else
                                    {
                                        next = _ByteHelper.Position - 3;
                                    }
                                    if (next >= 0)
                                    {
                                        _ByteHelper.IsHighHalf = false;
                                        _ByteHelper.Position = next;
                                    }
                                }
                            }
                        }
                        else
                        {//地位左移则移动到高位
                            _ByteHelper.IsHighHalf = true;
                        }
                    }
                    // Up and Down move by one row of array entries, 8 or 16, keeping the nibble; a
                    // move that would leave the array is ignored.
                    if (KeyValidator.IsUpKey(e.Key))
                    {//上翻一行
                        int next = _ByteHelper.Position - oneLineNum;
                        if (next >= 0)
                        {
                            _ByteHelper.Position = next;
                        }
                    }
                    else if (KeyValidator.IsDownKey(e.Key))
                    {//下翻一行
                        int next = _ByteHelper.Position + oneLineNum;
                        if (ByteDataArray.Length > next)
                        {
                            _ByteHelper.Position = next;
                        }
                    }
                    // The old gray is cleared only if the cursor actually moved; LookUp returned
                    // this element, so its Data is set.
                    if (curHalfByte != null)
                    {
                        if (curHalfByte.Data.Index != _ByteHelper.Position || curHalfByte.IsHighHalf != _ByteHelper.IsHighHalf)
                        {//之前位置清空
                            if (curHalfByte.Background != Brushes.Transparent)
                            {
                                curHalfByte.Background = Brushes.Transparent;
                            }
                        }
                    }
                    // A drawn target is highlighted directly. Otherwise its row is scrolled to the
                    // top, clamped to the maximum: with 16 entries per row, index 500 is row 31,
                    // which becomes 20 when the maximum is 20; the rebuild then draws the cursor
                    // gray through AddByte.
                    var newCurHalfByte = LookUp(_ByteHelper.Position, _ByteHelper.IsHighHalf);
                    if (newCurHalfByte != null)
                    {
                        if (newCurHalfByte.Background != Brushes.Gray)
                        {
                            newCurHalfByte.Background = Brushes.Gray;
                            return;
                        }
                    }
                    else if (_ByteHelper.Position >= 0)
                    {//大于当前滚动能显示的范围时要底层数组
                        int line = _ByteHelper.Position / oneLineNum;
                        if (line > scrollBar.Maximum)
                        {
                            line = (int)scrollBar.Maximum;
                        }
                        if (line >= scrollBar.Minimum && line <= scrollBar.Maximum)
                        {
                            if (scrollBar.Value != line)
                            {
                                scrollBar.Value = line;
                                return;
                            }
                        }
                    }
                }
                else if (isArrow)
                {
                    //滚动条上翻
                    if (KeyValidator.IsUpKey(e.Key))
                    {
                        // Without a valid cursor, Up and Down scroll one line when the data is
                        // taller than the view.
                        if (AllLines > 0 && ShowLines > 0 && AllLines > ShowLines)
                        {
                            double line = scrollBar.Value - 1;
                            if (line >= 0)
                            {
                                scrollBar.Value = line;
                                return;
                            }
                        }
                    }
                    //滚动条下翻
                    else if (KeyValidator.IsDownKey(e.Key))
                    {
                        if (AllLines > 0 && ShowLines > 0 && AllLines > ShowLines)
                        {
                            double line = scrollBar.Value + 1;
                            if (line <= scrollBar.Maximum)
                            {
                                scrollBar.Value = line;
                                return;
                            }
                        }
                    }
                }
            }
            else if (KeyValidator.IsPageDownKey(e.Key))
            {
                // Page Down moves the view by ShowLines rows and stops at the maximum; the cursor
                // is left where it was.
                if (AllLines > 0 && ShowLines > 0 && AllLines > ShowLines)
                {
                    double line = scrollBar.Value + ShowLines;
                    if (line >= 0 && line <= scrollBar.Maximum)
                    {
                        scrollBar.Value = line;
                        return;
                    }
                    else if (line > scrollBar.Maximum)
                    {
                        if (scrollBar.Value != scrollBar.Maximum)
                        {
                            scrollBar.Value = scrollBar.Maximum;
                            return;
                        }
                    }
                }
            }
            else if (KeyValidator.IsPageUpKey(e.Key))
            {
                // Page Up mirrors Page Down and stops at row 0.
                if (AllLines > 0 && ShowLines > 0 && AllLines > ShowLines)
                {
                    double line = scrollBar.Value - ShowLines;
                    if (line >= 0 && line <= scrollBar.Maximum)
                    {
                        scrollBar.Value = line;
                        return;
                    }
                    else if (line < 0)
                    {
                        if (scrollBar.Value != 0)
                        {
                            scrollBar.Value = 0;
                            return;
                        }
                    }
                }
            }
            else if (KeyValidator.IsHomeKey(e.Key))
            {
                // Home and End jump the view to the first or last scroll position without moving
                // the cursor.
                if (AllLines > 0 && ShowLines > 0 && AllLines > ShowLines)
                {
                    if (scrollBar.Value != 0)
                    {
                        scrollBar.Value = 0;
                        return;
                    }
                }
            }
            else if (KeyValidator.IsEndKey(e.Key))
            {
                if (AllLines > 0 && ShowLines > 0 && AllLines > ShowLines && scrollBar.Value != scrollBar.Maximum)
                {
                    scrollBar.Value = scrollBar.Maximum;
                }
            }
        }
        /// <summary>
        /// row-0 col-13 45 46
        /// 00 01 02 03|04 05 06 07
        ///  xx-3*8+2+7=33 34
        /// </summary>
        private bool CalculateRowColumn(int position, bool isHighHalf, out int row, out int column)
        {
            // Maps an array index and nibble to a row in hexDataStackPanel and a child slot in
            // that row, or returns false when the index is not in the visible rows. Byte mode uses
            // 3 slots per byte (high, low, separator): offset 5, low nibble gives 15 + 1 = 16.
            // Pair mode uses 5 slots per pair (byte i+1 high and low, byte i high and low,
            // separator), so an even offset adds 2: offset 6 high gives 3*5 + 2 = 17, offset 7 low
            // gives 15 + 1 = 16.
            row = -1;
            column = -1;
            //有效范围
            if (position >= 0 && ShowLines > 0 && AllLines > 0 && ByteDataArray != null && ByteDataArray.Length > position)
            {
                int oneLineNum = IsByte ? 8 : 16;
                //当前ui所处字节范围
                int startIndex = (int)scrollBar.Value * oneLineNum;
                int endIndex = startIndex + ShowLines * oneLineNum - 1;
                if (position >= startIndex && position <= endIndex)
                {
                    //系统中base的位置
                    int p = position - startIndex;
                    row = p / oneLineNum;//10进制所属行数,第0行开始
                    //生成的列的数量
                    int columnNum = p % oneLineNum;
                    p = columnNum;
                    int n = 0;
                    if (!IsByte)
                    {//0-low,1-high
                        n = p % 2;
                        p /= 2;
                    }
                    int bt = p * (IsByte ? 3 : 5);//a3 a0-low a1-high
                    if (!IsByte && n == 0)
                    {//找到最后一个
                        bt += 2;
                    }
                    if (!isHighHalf)
                    {
                        bt++;
                    }
                    column = bt;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the slot through CalculateRowColumn, then confirms the element there holds that
        /// index and nibble; a mismatch is logged and, like an off-screen index or a short row,
        /// gives null.
        /// </summary>
        private BaseHalfByte LookUp(int position, bool isHighHalf)
        {
            int row = -1;
            int column = -1;
            if (CalculateRowColumn(position, isHighHalf, out row, out column) && hexDataStackPanel.Children.Count > row)
            {
                var obj = hexDataStackPanel.Children[row];
                if (obj != null && obj is StackPanel)
                {
                    StackPanel sp = obj as StackPanel;
                    if (sp.Children.Count > column)
                    {
                        obj = sp.Children[column];
                        if (obj != null && obj is BaseHalfByte)
                        {
                            BaseHalfByte hb = obj as BaseHalfByte;
                            if (!hb.isSpace && hb.Data != null && hb.Data.Index == position && hb.IsHighHalf == isHighHalf)
                            {
                                return hb;
                            }
                            else
                            {//个别情况有越界现象
                                Console.WriteLine("LockUp error:row={0},col={1}", row, column);
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Moves the cursor to the given element; the previous cursor element loses its gray unless
        /// it is the same one. An element without Data clears the cursor by setting Position to -1.
        /// Focus is requested so following keys reach the key handler.
        /// </summary>
        public void ClickHalfByte(BaseHalfByte hb)
        {
            if (hb != null)
            {
                var oldhb = LookUp(_ByteHelper.Position, _ByteHelper.IsHighHalf);
                if (oldhb != null && oldhb.GetHashCode() != hb.GetHashCode() && oldhb.Background != Brushes.Transparent)
                {
                    oldhb.Background = Brushes.Transparent;
                }
                if (!hb.isSpace && hb.Background != Brushes.Gray)
                {
                    hb.Background = Brushes.Gray;
                }
                if (hb.Data != null)
                {
                    _ByteHelper.IsHighHalf = !hb.isSpace && hb.IsHighHalf;
                    _ByteHelper.Position = hb.Data.Index;
                }
                else
                {
                    _ByteHelper.Position = -1;
                }
                // A separator is not grayed itself; the cursor was set to the low nibble of the
                // byte it points at, e.g. the gap after byte 3 in byte mode selects byte 3's low
                // nibble, which is grayed here.
                if (hb.isSpace)
                {//分隔符要选中前一个字节
                    var curHalfByte = LookUp(_ByteHelper.Position, _ByteHelper.IsHighHalf);
                    if (curHalfByte != null && curHalfByte.Background != Brushes.Gray)
                    {
                        curHalfByte.Background = Brushes.Gray;
                    }
                }
                //聚焦到当前控件,用于按键操作数据
                if (!this.IsFocused)
                {
                    this.Focus();
                }
            }
        }
        /// <summary>
        /// Any left click inside the control requests focus so key presses reach the key handler.
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsFocused)
            {
                this.Focus();
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread once a second and, through the application dispatcher,
        /// toggles the cursor nibble between transparent and gray so it blinks. Invoke waits for
        /// the UI thread to finish the toggle. Nothing happens without a cursor, and exceptions are
        /// written to the console.
        /// </summary>
        private void TimeCallback(Object obj)
        {
            try
            {
                if (Application.Current != null && _ByteHelper.Position >= 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        var curHalfByte = LookUp(_ByteHelper.Position, _ByteHelper.IsHighHalf);
                        if (curHalfByte != null)
                        {
                            if (curHalfByte.Background != Brushes.Transparent)
                            {
                                curHalfByte.Background = Brushes.Transparent;
                            }
                            else
                            {
                                curHalfByte.Background = Brushes.Gray;
                            }
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TimeCallback error:" + ex.Message);
            }
        }
        /// <summary>
        /// The first focus creates the timer and later ones restart it, each time with a one-second
        /// first delay.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            RunTimer(1000, true);
        }
        /// <summary>
        /// Stops the blinking and leaves the cursor nibble gray so it stays visible while the
        /// control is unfocused.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TimerForHightFlash != null)
            {
                PauseTimer();
                var curHalfByte = LookUp(_ByteHelper.Position, _ByteHelper.IsHighHalf);
                if (curHalfByte != null && curHalfByte.Background != Brushes.Gray)
                {
                    curHalfByte.Background = Brushes.Gray;
                }
            }
        }
    }
}
