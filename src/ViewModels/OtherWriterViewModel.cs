using HOPE5000.Core;
using HOPE5000.Model;
using System.Collections.Generic;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels
{
    /// <summary>
    /// Firmware update of the other writers (those MainViewModel tracks in OtherWriterCache): the
    /// same dialog as InternalUpdateFwViewModel over that list. MenuViewModel.UpdateOtherWriterFW
    /// opens it; MainViewModel reloads it when a writer comes or goes.
    /// </summary>
    public class OtherWriterViewModel : InternalUpdateFwViewModel
    {
        public static bool OtherWriterViewIsOpen = false;

        protected override List<WriterInfoModel> GetWriters()
        {
            return Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(true, uint.MaxValue);
        }
    }
}
