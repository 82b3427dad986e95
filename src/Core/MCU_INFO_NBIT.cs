namespace HOPE5000.Core
{
    /// <summary>
    /// An opened file's IC information: the block the IC manager allocated for it, the IC's name and
    /// the IC's index in its driver. A class, so that callers can pass its fields by ref.
    /// </summary>
    public class MCU_INFO_NBIT
    {
        public ManagerType.MCU_INFO pInfo;
        public string mcuName = string.Empty;
        public int bodyIndexInDriver;
    }
}
