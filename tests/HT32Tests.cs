// The HT32 (32-bit) work below the screens: the smart-programming range strings and the sLib dialog
// reading a file's security library (through the IC manager stand-in, stubs/native/ICManager.c).
// HT32UserDefinedGroupModel can't be loaded here: its base holds WPF brushes.
using System;
using HOPE5000.Core;
using HOPE5000.ViewModels.HT32;
using UICoreFramework.Util;
using Xunit;

public class HT32SmartSettingTests
{
    [Fact]
    public void CodePagesOfAStepComeBackAsTheSameRangeString()
    {
        var step = new SmartSettingInfoModel32("Program");
        // The text is read as triplets; the spaces after the commas are accepted, and the two
        // area-0 triplets become the code page range text "2~5,8~9".
        step.init("0,2,5, 0,8,9, 1,-1,-1");

        Assert.True(step.IsSelect);
        Assert.Equal(1, step.ProgramIndex);
        Assert.Equal("2~5,8~9", step.CodeRangeSetting);
        // option and data follow the code pages, music and boot memory are absent
        Assert.Equal("0,2,5,0,8,9,1,-1,-1,4,-1,-1", step.getRangeSetting(true, true, false, false));
    }

    [Fact]
    public void WholeCodeAreaUnselectedStepAndMissingPages()
    {
        var step = new SmartSettingInfoModel32("Verify");
        // A lone "0,-1,-1" code triplet means the whole code area: index 0 and no page range text.
        step.init("0,-1,-1,3,-1,-1");
        Assert.Equal(0, step.ProgramIndex);
        Assert.Equal("", step.CodeRangeSetting);
        // The last two flags add area 2 between the parsed area 0 and area 3 triplets, and the
        // output stays ordered by area.
        Assert.Equal("0,-1,-1,2,-1,-1,3,-1,-1", step.getRangeSetting(false, false, true, true));

        // Empty text leaves the step unselected, and an unselected step writes "" whatever its
        // flags.
        step.init("");
        Assert.False(step.IsSelect);
        Assert.Equal("", step.getRangeSetting(true, true, true, true));
        // The fifth argument set to true makes even an unselected step write its whole-code
        // triplet.
        Assert.Equal("0,-1,-1", step.getRangeSetting(false, false, false, false, true));

        step.IsSelect = true;
        step.ProgramIndex = 1;
        // A selected step with index 1 but no code pages gives null, which differs from the "" of
        // an unselected step.
        Assert.Null(step.getRangeSetting(true, false, false, false));
    }
}

public class HT32sLibTests
{
    [Fact]
    public void SlibDialogShowsTheFileSecurityLibrary()
    {
        Assert.True(Singleton<IC_Manager_Agent>.Instance.InitialICManager(IntPtr.Zero));
        var file = new MCU_INFO_NBIT { mcuName = "MCU32-F64K" };
        // An empty path opens a new file for the named MCU; the body index is filled in by ref.
        file.pInfo = IC_Manager_Agent.OpenFile("", ref file.mcuName, ref file.bodyIndexInDriver);
        try
        {
            object info = null;
            Assert.True(IC_Manager_Agent.GetMcuInfo(file.pInfo, ref info));
            var info32 = (MCU_INFO_32BIT.MCU_Info_32Bit)info;
            info32.SecurityLibrary.EnableSecurityLibraryFlag = true;
            info32.SecurityLibrary.EnablePassword = 0x1234ABCD;
            info32.SecurityLibrary.BeginSector = 2;
            info32.SecurityLibrary.DataStartSector = 5;
            info32.SecurityLibrary.EndSector = 10;
            // info32 is a copy of the boxed struct, so it is boxed again into info before
            // UpdateMcuInfo writes it to the file.
            info = info32;
            Assert.True(IC_Manager_Agent.UpdateMcuInfo(ref file.pInfo, ref info, true));

            var slib = new HT32sLibSettingViewModel();
            slib.init(file);

            // Index 1 is the mode with a password, and the password is shown as eight upper-case
            // hex digits without a prefix.
            Assert.Equal(1, slib.PasswordSettingIndex);
            Assert.Equal("1234ABCD", slib.EnablePassword);
            // The list has one entry per page of program ROM, program size divided by MinPageSize;
            // each of the three indexes selects the entry of the sector that was set.
            Assert.Equal(info32.DataInfo.ProgramSizeByBytes / info32.OptionalItems.MinPageSize, (uint)slib.SectorList.Count);
            Assert.StartsWith("Sector2-0x", slib.SectorList[slib.StartSectorIndex]);
            Assert.StartsWith("Sector5-0x", slib.SectorList[slib.DataStartSectorIndex]);
            Assert.StartsWith("Sector10-0x", slib.SectorList[slib.EndSectorIndex]);

            // the disable-only mode has no sector choice
            slib.PasswordSettingIndex = 2;
            // Index 2 replaces the whole sector list with a single "N/A".
            Assert.Equal(new[] { "N/A" }, slib.SectorList);
        }
        finally
        {
            // The release sits in finally so the native data is freed even when an assertion
            // throws.
            IC_Manager_Agent.ReleaseData(ref file.pInfo);
        }
    }
}
