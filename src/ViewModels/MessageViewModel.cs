/*
 * Backs a confirmation dialog that asks the user to type a fixed word before going on. Tip0 and
 * Tip1 hold the prompt text, and TryClose accepts the input only when InputStr equals CompareStr.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HandyControl.Data;
using HOPE5000.Core;
using HOPE5000.CustomClass;
using HOPE5000.Langs;
using HOPE5000.Model;
using HOPE5000.UserControls;
using HOPE5000.Views;
using System;
using System.Windows;
using MessageBox = HandyControl.Controls.MessageBox;
using Window = System.Windows.Window;

namespace HOPE5000.ViewModels
{
    public class MessageViewModel : Caliburn.Micro.Screen
    {
        private string _Tip0 = @"若确认要使用部分烧录,";
        public string Tip0
        {
            get { return _Tip0; }
            set { _Tip0 = value; NotifyOfPropertyChange(() => Tip0); }
        }
        /// <summary>
        /// The quoted word in this prompt matches CompareStr, so the two must change together.
        /// </summary>
        private string _Tip1 = @"请在以下编辑框内输入""Partial""";
        public string Tip1
        {
            get { return _Tip1; }
            set { _Tip1 = value; NotifyOfPropertyChange(() => Tip1); }
        }
        private string _InputStr = "";
        public string InputStr
        {
            get { return _InputStr; }
            set { _InputStr = value; NotifyOfPropertyChange(() => InputStr); }
        }
        public string CompareStr = "Partial";
        public void TryClose()
        {
            // The comparison is ordinal and case sensitive, so "partial" is refused, and empty
            // input fails the length check. On a mismatch the dialog stays open and shows an error
            // message.
            if(InputStr.Length>0 && InputStr.Equals(CompareStr))
            {
                (base.GetView(null) as Window).DialogResult = true;
            }
            else
            {
                MessageBox.Show(Lang.InputError);
            }
        }
    }
}
