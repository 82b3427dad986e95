/*
 * Voice variant of the HT8 hex data view model, bound to one checked file.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using HandyControl.Controls;
using HandyControl.Data;
using HOPE5000.Langs;
using HOPE5000.Model;
using HT8GROUP;
using Syvadex.Core.ProjManager;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels.HT8.Voice
{
    public class HT8HexDataViewModel : HT8HexDataViewModelBase
    {
        public HT8HexDataViewModel(CheckFileInfoModel self) { this.self = self; }
        /// <summary>
        /// The finalizer logs whether Parent was still set when the object was collected.
        /// </summary>
        ~HT8HexDataViewModel() { Console.WriteLine($"~Voice.HT8HexDataViewModel, parent is null= {Parent == null}");  }
    }
}
