using HOPE5000.Model;

namespace HOPE5000.ViewModels.HT32.Music
{
    /// <summary>
    /// Hex view of a 32-bit file with a music ROM. The base reads every region, music included,
    /// through self in UpdateMCUData.
    /// </summary>
    public class HT32MusicHexDataViewModel : HT32HexDataViewModelBase
    {
        public HT32MusicHexDataViewModel(CheckFileInfoModel self)
            : base()
        {
            this.self = self;
        }
    }
}
