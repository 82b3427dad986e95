/*
 * Voice variant of the HT8 hex data view model; it stores the given CheckFileInfoModel in the
 * inherited self field and logs on finalization whether Parent was null.
 */
using System;
using Caliburn.Micro;
using HOPE5000.Controls;
using HOPE5000.Model;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.ViewModels.HT8.Voice
{
    public class HT8HexDataViewModel : HT8HexDataViewModelBase
    {
        public HT8HexDataViewModel(CheckFileInfoModel self)
        {
            this.self = self;
        }
        ~HT8HexDataViewModel()
        {
            Console.WriteLine("~Voice.HT8HexDataViewModel, parent is null= {0}", Parent == null);
        }
    }
}
