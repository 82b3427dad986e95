/*
 * Backs a preview dialog that lists values as numbered hex lines. init turns a list of uint values
 * into display strings and then sets the line count and end index. Each setter raises a change
 * notification for the bound view, and the two close methods end the dialog with a false or true
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace HOPE5000.ViewModels
{
    public class FilePreviewViewModel : Caliburn.Micro.Screen
    {
        private int _DataSize = 1;
        public int DataSize
        {
            get { return _DataSize; }
            set
            {
                _DataSize = value;
                NotifyOfPropertyChange(() => DataSize);
            }
        }
        private int _Start = 1;
        public int Start
        {
            get { return _Start; }
            set
            {
                _Start = value;
                NotifyOfPropertyChange(() => Start);
            }
        }
        private int _End = 1;
        public int End
        {
            get { return _End; }
            set
            {
                _End = value;
                NotifyOfPropertyChange(() => End);
            }
        }
        private List<string> _FileBuf;
        public List<string> FileBuf
        {
            get { return _FileBuf; }
            set
            {
                _FileBuf = value;
                NotifyOfPropertyChange(() => FileBuf);
            }
        }
        public void init(int len,List<uint> list)
        {
            // The width in bytes is kept within 0..4, and anything outside that range becomes 4,
            // which shows all eight hex digits.
            if (len < 0 || len > 4) len = 4;
            List<string> data = new List<string>(list.Count);
            for(int i = 0; i < list.Count; i++)
            {
                // Each line is a 1-based number, a tab, then the value as eight uppercase hex
                // digits with the leading digits cut down to len*2. For example, len 2 and
                // 0x1234ABCD give "1:\tABCDh".
                data.Add(string.Format("{0}:\t{1}h", i + 1, list[i].ToString("X8").Substring(8 - len*2)));
            }
            FileBuf = data;
            // DataSize and End both become the line count, so an empty list sets both to 0 while
            // Start stays 1.
            DataSize = data.Count;
            End = data.Count;
        }
        public void TryClose()
        {
            (base.GetView(null) as Window).DialogResult = false;
        }
        public void TryClose2()
        {
            (base.GetView(null) as Window).DialogResult = true;
        }
    }
}
