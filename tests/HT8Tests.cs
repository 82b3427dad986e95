// The HT8 (8-bit) work below the screens: the smart-setting range rules, the preview of preloaded data,
// the package picture looked up in package.ini, and the checksum chain the hex view shows (through the
// IC manager stand-in, stubs/native/ICManager.c).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HOPE5000.Core;
using HOPE5000.Data;
using HOPE5000.Model;
using HOPE5000.ViewModels;
using HOPE5000.ViewModels.HT8;
using UICoreFramework.Util;
using Xunit;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_8BIT;

public class HT8SmartSettingTests
{
    [Fact]
    public void CustomRangesParseIntoTheIndexesAndWriteBackTheSameText()
    {
        var program = new SmartSettingInfoModel("Program");
        // The text is triplets of area, start and end in hex; the two area-0 triplets give custom
        // program ranges, with ProgramIndex 1 and RangeMap[0] "0~FF,200~2FF", area 1 whole gives
        // DataIndex 0, and the missing option triplet leaves OptionIndex 1.
        program.init("0,0,FF,0,200,2FF,1,-1,-1");

        Assert.True(program.IsSelect);
        Assert.Equal("0~FF,200~2FF", program.RangeMap[0]);
        Assert.Equal(1, program.ProgramIndex);
        Assert.Equal(0, program.DataIndex);
        Assert.Equal(1, program.OptionIndex);
        Assert.Equal("0~FF,200~2FF", program.ProgramRangeSetting(emROM_Type_8Bit.emProgramROM_8Bit));
        // Writing the step back gives the exact input text, so parsing and writing undo each other
        // for this string.
        Assert.Equal("0,0,FF,0,200,2FF,1,-1,-1", program.getRangeSetting());
    }

    [Fact]
    public void WholeAreasMissingAreasAndTheLockRule()
    {
        var erase = new SmartSettingInfoModel("Erase");
        // Whole program, no data ROM and a whole area 3 give the indexes 0, 1 and 0, and the text
        // written back is the text read.
        erase.init("0,-1,-1,3,-1,-1", hasDataROM: false);
        Assert.Equal(new[] { 0, 1, 0 }, new[] { erase.ProgramIndex, erase.DataIndex, erase.OptionIndex });
        Assert.Equal("", erase.ProgramRangeSetting(emROM_Type_8Bit.emProgramROM_8Bit));
        Assert.Equal("0,-1,-1,3,-1,-1", erase.getRangeSetting());

        var verify = new SmartSettingInfoModel("Verify");
        verify.init("1,-1,-1");
        Assert.Equal(2, verify.ProgramIndex);
        // The same text gives ProgramIndex 2 by default and 1 once a voice ROM is declared, so the
        // index depends on the ROM flags passed to init as well as on the text.
        verify.init("1,-1,-1", true, hasVoiceROM: true);
        Assert.Equal(1, verify.ProgramIndex);

        var lockStep = new SmartSettingInfoModel("Lock");
        // An empty Lock step is unselected with OptionIndex 1 and writes "".
        lockStep.init("");
        Assert.False(lockStep.IsSelect);
        Assert.Equal(1, lockStep.OptionIndex);
        Assert.Equal("", lockStep.getRangeSetting());
        lockStep.OptionIndex = 0;
        // With OptionIndex 0 and the true argument, the unselected step still writes a whole
        // program triplet followed by a whole area 1 triplet.
        Assert.Equal("0,-1,-1,1,-1,-1", lockStep.getRangeSetting(true));
    }

    [Fact]
    public void SmartSettingListsRangesByAreaThenStartPage()
    {
        var setting = new SmartSetting();
        setting.settingrangeList.Add(new SmartSettingRang { data_type = MTP_Data_Type.emVoiceROM, nStartPage = 0, nEndPage = 3 });
        setting.settingrangeList.Add(new SmartSettingRang { data_type = MTP_Data_Type.emDataROM, nStartPage = 5, nEndPage = 7 });
        setting.settingrangeList.Add(new SmartSettingRang { data_type = MTP_Data_Type.emDataROM, nStartPage = 1, nEndPage = 2 });

        // The output groups ranges by area, data before voice, and sorts by start page within an
        // area: the data range 1-2 comes before 5-7 although it was added later.
        Assert.Equal("1,1,2,1,5,7,2,0,3", setting.ToString());
    }
}

public class HT8PreloadPreviewTests
{
    [Fact]
    public void PreviewShowsEachPreloadedValueInItsPackLength()
    {
        var preview = new FilePreviewViewModel();
        // A pack length of 2 shows each value as four hex digits, so 0x12345678 is cut to 5678 and
        // 0xAB is padded to 00AB; lines are numbered from 1 and followed by a tab.
        preview.init(2, new List<uint> { 0x12345678, 0xAB, 7 });

        Assert.Equal(new[] { "1:\t5678h", "2:\t00ABh", "3:\t0007h" }, preview.FileBuf);
        Assert.Equal(3, preview.DataSize);
        Assert.Equal(1, preview.Start);
        Assert.Equal(3, preview.End);

        // A pack length of 9 still shows only the value's eight digits.
        preview.init(9, new List<uint> { 0x12345678 });
        Assert.Equal("1:\t12345678h", preview.FileBuf.Single());
    }
}

// Tests that write AppData\INI\package.ini beside the test binaries share this collection.
[CollectionDefinition("AppData package.ini", DisableParallelization = true)]
public class PackageIniCollection
{
}

/// <summary>
/// This class joins the non-parallel collection because it rewrites package.ini and then restores
/// it.
/// </summary>
[Collection("AppData package.ini")]
public class HT8PackagePictureTests : IDisposable
{
    // The program builds its paths by joining AppDomain's base folder with '\'-separated parts; the
    // test makes its files at those very paths (the kernel32 stand-in reads '\' as a folder separator).
    static readonly string Res = AppDomain.CurrentDomain.BaseDirectory + @"AppData\res\";
    /// <summary>
    /// Only this path is converted to the platform separator, because the test reads and writes it
    /// with File calls itself.
    /// </summary>
    readonly string ini = (AppDomain.CurrentDomain.BaseDirectory + @"AppData\INI\package.ini").Replace('\\', Path.DirectorySeparatorChar);
    readonly string savedIni;
    readonly List<string> files = new List<string>();
    readonly List<string> folders = new List<string>();

    public HT8PackagePictureTests()
    {
        // The parent AppData folder is made before INI, and each folder made here is recorded so
        // Dispose can remove it.
        MakeDirectory(Path.GetDirectoryName(Path.GetDirectoryName(ini)));
        MakeDirectory(Path.GetDirectoryName(ini));
        // Any package.ini already there is kept so that Dispose can put it back.
        savedIni = File.Exists(ini) ? File.ReadAllText(ini) : null;
        // The HT8 SOP16 entry points to a picture that is never created, and the closing "" ends
        // the file with a newline.
        File.WriteAllText(ini, string.Join("\n",
            "[e-WriterPro]", @"ICP(12)x2=ICP12.png",
            "[e-LinkPro2]", @"SOP8{PSDB-0.5P}=HT8\sop8psdb.png",
            "[HT8]", @"DIP8=HT8\DIP8.png", @"SOP16=HT8\missing.png",
            "[HT8_SPECIAL]", @"MCU8-MTP4K_DIP8=HT8\special.png",
            "[HT32]", @"LQFP48_A=HT32\lqfp48a.png", ""));
        // A picture is created for every entry except HT8\missing.png; HT32\LQFP64.png has no
        // entry of its own.
        foreach (var name in new[] { "ICP12.png", @"HT8\sop8psdb.png", @"HT8\DIP8.png", @"HT8\special.png", @"HT32\lqfp48a.png", @"HT32\LQFP64.png" })
        {
            File.WriteAllText(Res + name, "");
            files.Add(Res + name);
        }
    }

    void MakeDirectory(string dir)
    {
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
            // Inserting at the front keeps the deeper folder ahead of its parent, so Dispose
            // deletes children before parents.
            folders.Insert(0, dir);
        }
    }

    public void Dispose()
    {
        if (savedIni != null)
        {
            File.WriteAllText(ini, savedIni);
        }
        else
        {
            File.Delete(ini);
        }
        files.ForEach(File.Delete);
        // Only folders that are now empty are deleted, so a folder that still holds other files
        // stays.
        foreach (var dir in folders.Where(dir => !Directory.EnumerateFileSystemEntries(dir).Any()))
        {
            Directory.Delete(dir);
        }
    }

    [Fact]
    public void HT8PackagesFindTheirPictureByWriterThenFamily()
    {
        // The package "ICP(12)x2 21V" finds the key "ICP(12)x2" without its " 21V" tail, and the
        // writer text "e-WriterPro(1234)" finds the [e-WriterPro] section.
        var icp = new PackageModel("ICP(12)x2 21V", emMCU_InfoType.MCU_INFO_8BIT_TYPE, "MCU8-MTP4K", false, "e-WriterPro(1234)");
        Assert.True(icp.IsICP);
        Assert.Equal(Res + "ICP12.png", icp.Image);

        // Package drops the braced part, but the picture lookup uses the full braced key under
        // [e-LinkPro2], which the writer "e-LinkPro2 V2(55)" matches.
        var braced = new PackageModel("SOP8{PSDB-0.5P}", emMCU_InfoType.MCU_INFO_8BIT_TYPE, "MCU8-MTP4K", false, "e-LinkPro2 V2(55)");
        Assert.Equal("SOP8", braced.Package);
        Assert.Equal(Res + @"HT8\sop8psdb.png", braced.Image);

        // DIP8 has no entry for the writer and falls back to the [HT8] section; with the flag
        // true, the [HT8_SPECIAL] key is the MCU name, an underscore and the package.
        Assert.Equal(Res + @"HT8\DIP8.png", WriterInfoModel.GetPackageImage("DIP8", emMCU_InfoType.MCU_INFO_8BIT_TYPE, "MCU8-MTP4K", false, "e-WriterPro(1)"));
        Assert.Equal(Res + @"HT8\special.png", WriterInfoModel.GetPackageImage("DIP8", emMCU_InfoType.MCU_INFO_8BIT_TYPE, "MCU8-MTP4K", true, "e-WriterPro(1)"));
    }

    [Fact]
    public void HT32PackagesAndMissingPicturesOrWriters()
    {
        // "LQFP48{a}" finds the key LQFP48_A; LQFP64 has no entry and resolves to HT32\LQFP64.png,
        // the file named after the package.
        Assert.Equal(Res + @"HT32\lqfp48a.png", WriterInfoModel.GetPackageImage("LQFP48{a}", emMCU_InfoType.MCU_INFO_32BIT_TYPE, "", false, "e-WriterPro2(1)"));
        Assert.Equal(Res + @"HT32\LQFP64.png", WriterInfoModel.GetPackageImage("LQFP64", emMCU_InfoType.MCU_INFO_32BIT_TYPE, "", false, "e-WriterPro2(1)"));

        // The fallback path is returned when the entry's file is missing, when the writer name is
        // empty, or when the package is empty.
        const string notFound = "/Resource/Images/NotFound.png";
        Assert.Equal(notFound, WriterInfoModel.GetPackageImage("SOP16", emMCU_InfoType.MCU_INFO_8BIT_TYPE, "MCU8-MTP4K", false, "e-WriterPro(1)"));
        Assert.Equal(notFound, WriterInfoModel.GetPackageImage("DIP8", emMCU_InfoType.MCU_INFO_8BIT_TYPE, "MCU8-MTP4K", false, ""));
        Assert.Equal(notFound, new PackageModel("", emMCU_InfoType.MCU_INFO_8BIT_TYPE, "MCU8-MTP4K", false, "e-WriterPro(1)").Image);
    }
}

public class HT8ChecksumTests
{
    /// <summary>
    /// The byte sum is cut to 16 bits, the width of the checksum field.
    /// </summary>
    static ushort Sum(byte[] bytes) => (ushort)bytes.Sum(b => b);

    // The hex view's checksum list (HT8SubBaseSettingViewModel.UpdateChecksum): each range is set in
    // the MCU info and written back with the cover data, then its checksum is read back.
    [Fact]
    public void EachChecksumRangeAddsTheRomsItCovers()
    {
        Assert.True(Singleton<IC_Manager_Agent>.Instance.InitialICManager(IntPtr.Zero));
        string mcuName = "MCU8-MTP4K";
        int body = 0;
        MCU_INFO pInfo = IC_Manager_Agent.OpenFile(null, ref mcuName, ref body);
        Assert.NotEqual(IntPtr.Zero, pInfo.MCU_Info);
        try
        {
            Dictionary<RomDataType, byte[]> roms = null;
            // Called with a null map, HandleROMData fills it with the current ROMs; called with a
            // filled map, it writes those ROMs into the file.
            IC_Manager_Agent.HandleROMData(ref pInfo, ref roms);
            // The new arrays are zero-filled, so only the bytes set below count: 0x12 + 0x34 +
            // 0x56 = 0x9C for program ROM, and 0x78 from data ROM.
            var program = new byte[roms[RomDataType.emProgramROM].Length];
            var data = new byte[roms[RomDataType.emDataROM].Length];
            byte[] option = roms[RomDataType.emOptionROM];
            program[0] = 0x12;
            program[1] = 0x34;
            program[program.Length - 1] = 0x56;
            data[0] = 0x78;
            var changed = new Dictionary<RomDataType, byte[]> { { RomDataType.emProgramROM, program }, { RomDataType.emDataROM, data } };
            // The map holds no option ROM entry, so option ROM keeps the contents read above and
            // its sum is taken from that array.
            IC_Manager_Agent.HandleROMData(ref pInfo, ref changed);

            var ranges = new[] { emCalRange_8Bit.emProgram_8Bit, emCalRange_8Bit.emProgramAndOption_8Bit, emCalRange_8Bit.emProgramAndOptionAndData_8Bit };
            var expected = new[] { (ushort)0x9C, (ushort)(0x9C + Sum(option)), (ushort)(0x9C + Sum(option) + 0x78) };
            for (int i = 0; i < ranges.Length; i++)
            {
                // The info is read again on each pass; UpdateMcuInfo with true then recomputes
                // CheckSum for the chosen range and returns it through info.
                Assert.True(IC_Manager_Agent.GetMcuInfo(pInfo, out MCU_Info_8Bit info));
                info.OptionInfo.CalcuteRange = ranges[i];
                Assert.True(IC_Manager_Agent.UpdateMcuInfo(ref pInfo, ref info, true));
                Assert.Equal(expected[i], info.OptionInfo.CheckSum);
                if (i == 0)
                {
                    // The checksum is shown as four upper-case hex digits followed by H.
                    Assert.Equal("009CH", string.Format("{0}H", info.OptionInfo.CheckSum.ToString("X4")));
                }
            }
            // The range set last stays in the file after the loop.
            Assert.True(IC_Manager_Agent.GetMcuInfo(pInfo, out MCU_Info_8Bit last));
            Assert.Equal(emCalRange_8Bit.emProgramAndOptionAndData_8Bit, last.OptionInfo.CalcuteRange);
        }
        finally
        {
            IC_Manager_Agent.ReleaseData(ref pInfo);
        }
    }
}
