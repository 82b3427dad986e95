/*
 * Exported through MEF as HT32HexDataViewModelBase, with a new instance for each import, and adds
 * only closing of its dialog window.
 */
using Caliburn.Micro;
using HOPE5000.Model;
using HOPE5000.Properties;
using Syvadex.Controls;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// HT32對高位機HEX數據修改
    /// </summary>
    [Export(typeof(HT32HexDataViewModelBase))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HT32HexDataModifyViewModel : HT32HexDataViewModelBase
    {
        /// <summary>
        /// Setting DialogResult on a Window opened with ShowDialog closes it and returns b to the
        /// caller.
        /// </summary>
        public void TryClose(bool b)
        {
            (GetView(null) as Window).DialogResult = b;
        }
    }
}
