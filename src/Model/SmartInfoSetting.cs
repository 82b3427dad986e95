/*
 * Groups one SmartSetting for each operation (erase, blank, verify, program and lock) together
 * with special data entries. The constructor creates every field, so none of them starts out null.
 */
using HOPE5000.Core;

namespace HOPE5000.Model
{
    public class SmartInfoSetting
    {
        public SmartSetting EraseSetting;
        public SmartSetting BlankSetting;
        public SmartSetting VerifySetting;
        public SmartSetting ProgramSetting;
        public SmartSetting LockSetting;
        public MCU_INFO_8BIT.SPECIAL_DATA_8BIT[] SpecialSetting;
        public SmartInfoSetting()
        {
            EraseSetting = new SmartSetting();
            BlankSetting = new SmartSetting();
            VerifySetting = new SmartSetting();
            ProgramSetting = new SmartSetting();
            LockSetting = new SmartSetting();
            // Only the three-slot array is created here, and its elements keep their default
            // values.
            SpecialSetting = new MCU_INFO_8BIT.SPECIAL_DATA_8BIT[3];
        }
    }
}
