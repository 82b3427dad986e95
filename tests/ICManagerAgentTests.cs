/*
 * Drives IC_Manager_Agent through the native IC manager: it opens new and existing files for an
 * 8-bit or a 32-bit IC, reads and updates the MCU info struct and the writer parameters, reads and
 * writes ROM data, then saves, reopens and releases. The constructor gives each test its own
 * temporary folder and initialises the IC manager singleton first. Dispose deletes that folder
 * with everything in it. Open wraps OpenFile, which fills in the IC name and body index by ref. It
 * returns the info handle that every later call takes and that ReleaseData clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HOPE5000.Core;
using Syvadex.Util;
using UICoreFramework.Util;
using Xunit;
using static HOPE5000.Core.ManagerType;

/// <summary>File work through IC_Manager_Agent and the native IC manager stand-in.</summary>
public class ICManagerAgentTests : IDisposable
{
    /// <summary>
    /// A fresh GUID per test instance keeps the folders of tests that run at the same time apart,
    /// so one test's Dispose never deletes another's files.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "icm-" + Guid.NewGuid().ToString("N"));

    public ICManagerAgentTests()
    {
        Directory.CreateDirectory(dir);
        Assert.True(Singleton<IC_Manager_Agent>.Instance.InitialICManager(IntPtr.Zero));
    }

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Takes the first IC name listed for that driver kind; First throws if the driver lists none.
    /// </summary>
    private static string FirstIC(emDriverType driver) => Singleton<IC_Manager_Agent>.Instance.GetAllICName(driver).First();

    private static MCU_INFO_NBIT Open(string path, string mcuName)
    {
        var file = new MCU_INFO_NBIT { mcuName = mcuName };
        // mcuName goes in by ref, so when an existing file is opened with an empty name the call
        // fills in the IC the file names.
        file.pInfo = IC_Manager_Agent.OpenFile(path, ref file.mcuName, ref file.bodyIndexInDriver);
        return file;
    }

    /// <summary>One Intel HEX record with its checksum.</summary>
    private static string Record(int address, int type, params byte[] data)
    {
        // Record layout: byte count, 16-bit address high byte then low byte, record type, the
        // data, then a checksum that makes all bytes sum to zero modulo 256.
        var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
        bytes.AddRange(data);
        // Subtraction binds tighter than &, so this is (0x100 - sum) & 0xFF; for Record(0, 1) the
        // bytes 00 00 00 01 sum to 1, giving FF and the line ":00000001FF", while a sum of 0 gives
        // 0x100 & 0xFF = 00.
        bytes.Add((byte)(0x100 - bytes.Sum(b => b) & 0xFF));
        return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
    }

    [Theory]
    [InlineData(emDriverType.emDriver8Bit, emMCU_InfoType.MCU_INFO_8BIT_TYPE, typeof(MCU_INFO_8BIT.MCU_Info_8Bit))]
    [InlineData(emDriverType.emDriver32Bit, emMCU_InfoType.MCU_INFO_32BIT_TYPE, typeof(MCU_INFO_32BIT.MCU_Info_32Bit))]
    public void NewFileGivesItsKindOfStructKeepsAnUpdateAndIsReleased(emDriverType driver, emMCU_InfoType infoType, Type structType)
    {
        string ic = FirstIC(driver);
        Assert.Contains(ic, Singleton<IC_Manager_Agent>.Instance.GetAllICName());
        var file = Open(null, ic);
        Assert.Equal(infoType, file.pInfo.InfoType);
        Assert.Equal(ic, file.mcuName);

        object info = null;
        Assert.True(IC_Manager_Agent.GetMcuInfo(file.pInfo, ref info));
        Assert.IsType(structType, info);
        // The struct is boxed in info, so the pattern variable is a copy; the changed copy has to
        // be boxed back into info before UpdateMcuInfo sees it.
        if (info is MCU_INFO_8BIT.MCU_Info_8Bit info8)
        {
            info8.SmartInfo.AuthorizationCount = 7;
            info = info8;
        }
        else
        {
            var info32 = (MCU_INFO_32BIT.MCU_Info_32Bit)info;
            info32.SmartInfo.AuthorizationCount = 7;
            info = info32;
        }
        Assert.True(IC_Manager_Agent.UpdateMcuInfo(ref file.pInfo, ref info, true));
        Assert.Equal(7u, IC_Manager_Agent.GetAuthorizationCount(file.pInfo));

        // The handle struct is copied before release; once ReleaseData zeroes file.pInfo.MCU_Info,
        // GetMcuInfo on the copy must fail because the native data behind it is gone.
        var copy = file.pInfo;
        IC_Manager_Agent.ReleaseData(ref file.pInfo);
        Assert.Equal(IntPtr.Zero, file.pInfo.MCU_Info);
        Assert.False(IC_Manager_Agent.GetMcuInfo(copy, ref info));
    }

    [Fact]
    public void IntelHexOpenedFor32BitICShowsItsBytesInProgramROM()
    {
        string hex = Path.Combine(dir, "code.hex");
        // A type 4 record sets the upper 16 address bits to zero, two type 0 records place data at
        // 0x0000 and 0x0100, and the type 1 record ends the file.
        File.WriteAllLines(hex, new[]
        {
            Record(0, 4, 0x00, 0x00),
            Record(0x0000, 0, 0x01, 0x02, 0x03, 0x04),
            Record(0x0100, 0, 0xAA, 0xBB),
            Record(0, 1),
        });
        var file = Open(hex, FirstIC(emDriverType.emDriver32Bit));
        Assert.Equal(emMCU_InfoType.MCU_INFO_32BIT_TYPE, file.pInfo.InfoType);
        Assert.Equal(emFileType.emHEX32_FileType, IC_Manager_Agent.GetFileType(file.pInfo));

        Dictionary<RomDataType, byte[]> map = null;
        Assert.NotNull(IC_Manager_Agent.HandleROMData(ref file.pInfo, ref map));
        byte[] program = map[RomDataType.emProgramROM];
        // The fifth byte was never written and reads back as 0xFF, so gaps in the hex file come
        // out as 0xFF in program ROM.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF }, program.Take(5));
        Assert.Equal(new byte[] { 0xAA, 0xBB }, program.Skip(0x100).Take(2));
        Assert.True(IC_Manager_Agent.HT32_CheckProgramSize(file));
        IC_Manager_Agent.ReleaseData(ref file.pInfo);
    }

    [Theory]
    [InlineData(emDriverType.emDriver8Bit)]
    [InlineData(emDriverType.emDriver32Bit)]
    public void ProgramDataGivenThenSavedComesBackWhenOpened(emDriverType driver)
    {
        var file = Open("", FirstIC(driver));
        Dictionary<RomDataType, byte[]> map = null;
        IC_Manager_Agent.HandleROMData(ref file.pInfo, ref map);
        // The byte cast wraps i * 7 + 1 modulo 256, so positions 0, 1, 2 get 1, 8, 15 and every
        // byte differs from the blank ROM around it.
        byte[] program = map[RomDataType.emProgramROM].Select((b, i) => (byte)(i * 7 + 1)).ToArray();
        var changed = new Dictionary<RomDataType, byte[]> { { RomDataType.emProgramROM, program } };
        Assert.NotNull(IC_Manager_Agent.HandleROMData(ref file.pInfo, ref changed));

        // The extension comes from the file's own type, so the reopened file is read in the format
        // it was saved in.
        string path = Path.Combine(dir, file.mcuName + "." + IC_Manager_Agent.FileTypeToFormat(IC_Manager_Agent.GetFileType(file.pInfo)));
        Assert.True(IC_Manager_Agent.SaveFile(ref file.pInfo, path));
        IC_Manager_Agent.ReleaseData(ref file.pInfo);

        // No IC name is given; the assertion checks that the saved file names its IC itself.
        var opened = Open(path, "");
        Assert.Equal(file.mcuName, opened.mcuName);
        Dictionary<RomDataType, byte[]> back = null;
        IC_Manager_Agent.HandleROMData(ref opened.pInfo, ref back);
        Assert.Equal(program, back[RomDataType.emProgramROM]);
        IC_Manager_Agent.ReleaseData(ref opened.pInfo);
    }

    [Theory]
    [InlineData(emDriverType.emDriver8Bit, DeviceEnumType.em_eWriterPro2_8, emParamType.emeWriterPro2Param, typeof(WriterParamType.PRO2_PARAM_8BIT))]
    [InlineData(emDriverType.emDriver32Bit, DeviceEnumType.em_eWriterPro2_32, emParamType.emeWriterPro2_32Param, typeof(WriterParamType.PRO2_PARAM_32BIT))]
    public void ChosenWriterGivesItsParamsWhichKeepAChangeAndComeBackWithTheProject(emDriverType driver, DeviceEnumType writer, emParamType paramType, Type structType)
    {
        var file = Open(null, FirstIC(driver));
        object info = null;
        // a writer change, as MainViewModel.PrepareWriterParam makes it
        Assert.True(IC_Manager_Agent.GetMcuInfo(file.pInfo, ref info) && Tool.SetFieldValueEx(info, "DeviceType", writer));
        Assert.True(IC_Manager_Agent.UpdateMcuInfo(ref file.pInfo, ref info, true));
        Assert.True(IC_Manager_Agent.GetMcuInfo(file.pInfo, ref info));
        var type = emParamType.emNoneParam;
        Assert.True(Tool.GetFieldValue(info, "ParameterType", ref type));
        Assert.Equal(paramType, type);

        object param = null;
        Assert.True(IC_Manager_Agent.GetWriterParam(info, ref param));
        Assert.IsType(structType, param);
        // Both fields are set on the boxed parameter struct, so UpdateWriterParam receives the
        // changed values without any unboxing.
        Assert.True(param.TryUpdateFieldValue("BuzzerControl", (byte)2) && param.TryUpdateFieldValue("UserSelectProgrammingPackage", "ICP"));
        Assert.True(IC_Manager_Agent.UpdateWriterParam(ref info, param));

        string path = Path.Combine(dir, file.mcuName + "." + IC_Manager_Agent.FileTypeToFormat(IC_Manager_Agent.GetFileType(file.pInfo)));
        Assert.True(IC_Manager_Agent.SaveFile(ref file.pInfo, path));
        IC_Manager_Agent.ReleaseData(ref file.pInfo);
        var opened = Open(path, "");
        Assert.True(IC_Manager_Agent.GetMcuInfo(opened.pInfo, ref info) && IC_Manager_Agent.GetWriterParam(info, ref param));
        byte buzzer = 0;
        string package = "";
        Assert.True(Tool.GetFieldValue(param, "BuzzerControl", ref buzzer) && Tool.GetFieldValue(param, "UserSelectProgrammingPackage", ref package));
        Assert.Equal((byte)2, buzzer);
        Assert.Equal("ICP", package);
        IC_Manager_Agent.ReleaseData(ref opened.pInfo);
    }

    [Fact]
    public void MissingFileFailsToOpenWithAnError()
    {
        // A missing path returns a zero handle with info type NONE, and the agent's last error is
        // left nonzero.
        var file = Open(Path.Combine(dir, "missing.h32"), FirstIC(emDriverType.emDriver32Bit));
        Assert.Equal(IntPtr.Zero, file.pInfo.MCU_Info);
        Assert.Equal(emMCU_InfoType.MCU_INFO_NONE, file.pInfo.InfoType);
        Assert.NotEqual(0, Singleton<IC_Manager_Agent>.Instance.GetLastError());
    }
}
