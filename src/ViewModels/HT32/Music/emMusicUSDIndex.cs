namespace HOPE5000.ViewModels.HT32.Music
{
    /// <summary>
    /// Values of HT32MusicSmartProgrammingViewModel.USDProgramRomIndex: which ROM the user-defined
    /// groups are taken from. 0 means none, so a cleared index compares equal to emNone.
    /// </summary>
    public enum emMusicUSDIndex
    {
        emNone = 0,
        emMusicCodeRom = 1
    }
}
