/*
 * Keeps the CheckFileInfoModel it is given as the base class's self and, when finalized, logs
 * whether Parent was still set.
 */
using System;

namespace HOPE5000.ViewModels.HT8
{
    public class HexDataViewModel : HT8HexDataViewModelBase
    {
        public HexDataViewModel(Model.CheckFileInfoModel self)
        {
            this.self = self;
        }

        ~HexDataViewModel()
        {
            Console.WriteLine("~HexDataViewModel, parent is null= " + (Parent == null));
        }
    }
}
