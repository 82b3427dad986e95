namespace HOPE5000.Data
{
    /// <summary>
    /// File type sets for IC_Manager_Agent.FileTypeToFormat, as bits of ManagerType.emFileType.
    /// </summary>
    public enum EmuFileType : uint
    {
        /// <summary>
        /// Every type the open dialog offers: the HT8 set 0x07 (otp, mtp, pnd) and the HT32 set
        /// 0x70 (h32, bin, hex), so the recent page lists what can be opened again.
        /// </summary>
        HexFileType = 0x77
    }
}
