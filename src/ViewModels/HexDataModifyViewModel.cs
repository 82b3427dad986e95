/*
 * Holds the byte buffers and display flags for a hex edit dialog: program, option and data bytes,
 * a lock list, the data tab title, and switches for showing options, byte view and hiding ROM
 * data. Each setter raises a change notification so bound views update. An array counts as changed
 * only when a new array is assigned, not when its bytes are altered in place. The dialog ends
 * through TryClose with a false result or TryClose2 with a true result.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.CustomClass;
using HOPE5000.Langs;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Window = System.Windows.Window;

namespace HOPE5000.ViewModels
{
    public class HexDataModifyViewModel : Caliburn.Micro.Screen
    {
        private byte[] _Program;
        public byte[] Program
        {
            get { return _Program; }
            set
            {
                _Program = value;
                NotifyOfPropertyChange(() => Program);
            }
        }
        private List<int> _LockList;
        public List<int> LockList
        {
            get { return _LockList; }
            set
            {
                _LockList = value;
                NotifyOfPropertyChange(() => LockList);
            }
        }
        private byte[] _Option;
        public byte[] Option
        {
            get { return _Option; }
            set
            {
                _Option = value;
                NotifyOfPropertyChange(() => Option);
            }
        }
        private bool _IsDisplayOption = false;
        public bool IsDisplayOption
        {
            get { return _IsDisplayOption; }
            set
            {
                _IsDisplayOption = value;
                NotifyOfPropertyChange(() => IsDisplayOption);
            }
        }
        private byte[] _Data;
        public byte[] Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                NotifyOfPropertyChange(() => Data);
            }
        }
        private string _DataTabHeader = "Data";
        public string DataTabHeader
        {
            get { return _DataTabHeader; }
            set
            {
                _DataTabHeader = value;
                NotifyOfPropertyChange(() => DataTabHeader);
            }
        }
        private bool _IsByteData = true;
        public bool IsByteData
        {
            get { return _IsByteData; }
            set
            {
                _IsByteData = value;
                NotifyOfPropertyChange(() => IsByteData);
            }
        }
        private bool _IsHideROMData = false;
        public bool IsHideROMData
        {
            get { return _IsHideROMData; }
            set
            {
                _IsHideROMData = value;
                NotifyOfPropertyChange(() => IsHideROMData);
            }
        }
        public void test()
        {
            // Does nothing when Program is null or empty.
            if (Program != null && Program.Length > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    // The array is copied before each change and the copy is assigned back, so
                    // each of the three rounds raises a notification with a new array. For
                    // example, a first byte of 0x10 ends as 0x13, and 0xFE wraps past 0xFF to
                    // 0x01.
                    byte[] p = Program.ToArray();
                    p[0]++;
                    Program = p;
                }
            }
        }
        /// <summary>
        /// Setting DialogResult closes the dialog with a false result.
        /// </summary>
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
