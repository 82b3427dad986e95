// Writer_Manager_Agent through the HSystem\WriterManager.dll stand-in (stubs/native/WriterManager.c),
// whose test hooks plug and unplug the writers the device side reports; the files the writer works on
// are opened through IC_Manager_Agent, as the program opens them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using HOPE5000.Core;
using HOPE5000.ViewModels;
using UICoreFramework.Util;
using Xunit;
using static HOPE5000.Core.ManagerType;

/// <summary>
/// xUnit builds a new instance of this class for each test and calls Dispose after it, so the
/// plugged and opened lists only ever hold what that one test created. The agent, though, is a
/// shared singleton, so anything a test sets on it stays set unless Dispose undoes it.
/// </summary>
public class WriterManagerAgentTests : IDisposable
{
    const string Dll = @"HSystem\WriterManager.dll";
    /// <summary>
    /// AddWriter returns a handle that Plug writes back into the struct. RemoveWriter takes that
    /// handle. SetSupportWriters takes a mask of DeviceEnumType flags, and Dispose sets it back to
    /// 0.
    /// </summary>
    [DllImport(Dll)] static extern IntPtr WMD_Stub_AddWriter(ref WriterInformationStruct writer);
    [DllImport(Dll)] static extern int WMD_Stub_RemoveWriter(IntPtr handle);
    [DllImport(Dll)] static extern void WMD_Stub_SetSupportWriters(uint types);

    /// <summary>
    /// This is a process-wide instance rather than a fresh object, which is why Dispose has to
    /// reset IsBusy.
    /// </summary>
    readonly Writer_Manager_Agent agent = Writer_Manager_Agent.Instance;
    readonly List<IntPtr> plugged = new List<IntPtr>();
    readonly List<MCU_INFO_NBIT> opened = new List<MCU_INFO_NBIT>();

    /// <summary>
    /// Builds the writer record a device would report and registers it. The handle is recorded so
    /// Dispose can unplug it even if the test fails first.
    /// </summary>
    WriterInformationStruct Plug(string name, DeviceEnumType type, DeviceEnumSubType subType = DeviceEnumSubType.em_StandardFW)
    {
        var w = new WriterInformationStruct { DeviceName = name, DeviceType = type, DeviceSubType = subType, DeviceID = new byte[20] };
        // The last byte of the 20-byte DeviceID is 7. Every writer name the tests expect ends in
        // "(0007)", which matches this byte.
        w.DeviceID[19] = 7;
        // The handle is stored in w before w is returned, so later calls that pass this struct by
        // ref carry the handle of the registered writer.
        w.DeviceHandle = WMD_Stub_AddWriter(ref w);
        plugged.Add(w.DeviceHandle);
        return w;
    }

    /// <summary>
    /// This MCU_INFO is built directly, not through IC_Manager_Agent, and is not added to opened,
    /// so Dispose never releases it. Tests use it where only the IC record itself is needed, not
    /// ROM data.
    /// </summary>
    static MCU_INFO OpenedIc() => new MCU_INFO { InfoType = emMCU_InfoType.MCU_INFO_8BIT_TYPE, MCU_Info = new IntPtr(0x1000) };

    // A new file for the IC, as MenuViewModel.LoadProject opens one.
    MCU_INFO_NBIT OpenNew(string ic)
    {
        // The IC manager must be initialised before OpenFile. Calling it again on each open is
        // expected to succeed.
        Assert.True(Singleton<IC_Manager_Agent>.Instance.InitialICManager(IntPtr.Zero));
        var file = new MCU_INFO_NBIT { mcuName = ic };
        // An empty path asks for a new file. mcuName and bodyIndexInDriver are passed by ref, so
        // OpenFile can rewrite them.
        file.pInfo = IC_Manager_Agent.OpenFile("", ref file.mcuName, ref file.bodyIndexInDriver);
        opened.Add(file);
        return file;
    }

    /// <summary>
    /// Given a null dictionary, HandleROMData is expected to fill it with the file's ROMs.
    /// SetProgramRom below passes a filled dictionary instead, to write the program ROM back.
    /// </summary>
    static byte[] ProgramRom(MCU_INFO_NBIT file)
    {
        Dictionary<RomDataType, byte[]> roms = null;
        IC_Manager_Agent.HandleROMData(ref file.pInfo, ref roms);
        return roms[RomDataType.emProgramROM];
    }

    static void SetProgramRom(MCU_INFO_NBIT file, byte[] rom)
    {
        var roms = new Dictionary<RomDataType, byte[]> { { RomDataType.emProgramROM, rom } };
        Assert.NotNull(IC_Manager_Agent.HandleROMData(ref file.pInfo, ref roms));
    }

    /// <summary>
    /// Unplugs the writers, releases the files and clears the support mask. It also drops IsBusy,
    /// so a test that fails while busy cannot block the next one.
    /// </summary>
    public void Dispose()
    {
        plugged.ForEach(h => WMD_Stub_RemoveWriter(h));
        opened.ForEach(f => IC_Manager_Agent.ReleaseData(ref f.pInfo));
        WMD_Stub_SetSupportWriters(0);
        agent.IsBusy = false;
    }

    /// <summary>
    /// With the subtype check off, every connected writer whose type is in the mask is returned,
    /// sorted by name. The standard and Lite subtypes are dropped when the check is on, while
    /// em_eLinkPro2Others is kept. A mask of 0 returns nothing.
    /// </summary>
    [Fact]
    public void ConnectedDevicesOfTheTypesAskedSortedAndOtherDevicesOnlyDropsStandardAndLite()
    {
        Plug("eLinkPro2", DeviceEnumType.em_eLinkPro2, DeviceEnumSubType.em_eLinkPro2Others);
        Plug("eWriterPro2", DeviceEnumType.em_eWriterPro2_8);
        Plug("e-Link8 Lite", DeviceEnumType.em_eWriterPro2_8, DeviceEnumSubType.em_eLink8_Lite);
        Plug("BX", DeviceEnumType.em_BX_Writer);
        // The types are combined as bit flags, so BX, whose type is not in the mask, is left out.
        uint types = (uint)(DeviceEnumType.em_eLinkPro2 | DeviceEnumType.em_eWriterPro2_8);

        Assert.Equal(new[] { "e-Link8 Lite(0007)", "eLinkPro2(0007)", "eWriterPro2(0007)" },
            agent.GetSupportAndConnectedDevice(false, types).Select(w => w.Name));
        Assert.Equal(new[] { "eLinkPro2(0007)" }, agent.GetSupportAndConnectedDevice(true, types).Select(w => w.Name));
        Assert.Empty(agent.GetSupportAndConnectedDevice(false, 0));
    }

    /// <summary>
    /// Here the types come from the mask set through SetSupportWriters. Note that the bool has the
    /// opposite effect to the other overload: true keeps only the standard-firmware writer.
    /// </summary>
    [Fact]
    public void ConnectedDevicesForAnIcAreThoseOfItsSupportedTypesAndSubTypeCheckKeepsStandardOnly()
    {
        Plug("eLinkPro2", DeviceEnumType.em_eLinkPro2, DeviceEnumSubType.em_eLinkPro2Others);
        Plug("eWriterPro2", DeviceEnumType.em_eWriterPro2_8);
        Plug("BX", DeviceEnumType.em_BX_Writer);
        WMD_Stub_SetSupportWriters((uint)(DeviceEnumType.em_eLinkPro2 | DeviceEnumType.em_eWriterPro2_8));
        var ic = new MCU_INFO_NBIT { pInfo = OpenedIc(), mcuName = "HT66F0185" };

        Assert.Equal(new[] { "eLinkPro2(0007)", "eWriterPro2(0007)" }, agent.GetSupportAndConnectedDevice(ic).Select(w => w.Name));
        Assert.Equal(new[] { "eWriterPro2(0007)" }, agent.GetSupportAndConnectedDevice(ic, true).Select(w => w.Name));
        // Without an mcuName, no writer is returned, even though a support mask is set.
        Assert.Empty(agent.GetSupportAndConnectedDevice(new MCU_INFO_NBIT { pInfo = OpenedIc() }));
    }

    [Fact]
    public void ExecuteWriterActionIsRefusedWhileBusy()
    {
        var writer = Plug("eLinkPro2", DeviceEnumType.em_eLinkPro2);
        var ic = OpenNew("MCU8-MTP4K").pInfo;

        agent.IsBusy = true;
        // While IsBusy is set, the action is refused with -1. After a successful action, IsBusy is
        // false again.
        Assert.Equal(-1, agent.ExecuteWriterAction(ref ic, "Blank", ref writer));
        agent.IsBusy = false;
        Assert.Equal(0, agent.ExecuteWriterAction(ref ic, "Blank", ref writer));
        Assert.False(agent.IsBusy);
    }

    // HT8SubBaseSettingViewModel.ExecuteAction: "DownloadFile", then the action; Read fills the
    // opened file's ROMs, which UpdateMCUData then shows.
    [Fact]
    public void ProgramThenReadIntoASecondFileGivesBackTheProgrammedRom()
    {
        var writer = Plug("eWriterPro2", DeviceEnumType.em_eWriterPro2_8);
        var source = OpenNew("MCU8-MTP4K");
        var rom = ProgramRom(source);
        // The cast to byte wraps. For example, at i=37 the value 259 becomes 3, so the pattern
        // differs from the ROM's initial contents.
        for (int i = 0; i < rom.Length; i++) rom[i] = (byte)(i * 7);
        SetProgramRom(source, rom);
        var target = OpenNew("MCU8-MTP4K");

        // The file goes to the writer first, then Program writes it to the chip. Read then fills
        // the second, untouched file, so matching bytes can only have come back from the chip.
        Assert.Equal(0, agent.ExecuteWriterAction(ref source.pInfo, "DownloadFile", ref writer, true));
        Assert.Equal(0, agent.ExecuteWriterAction(ref source.pInfo, "Program", ref writer));
        Assert.Equal(0, agent.ExecuteWriterAction(ref target.pInfo, "Read", ref writer));

        Assert.Equal(rom, ProgramRom(target));
    }

    [Fact]
    public void VerifyAfterAByteOfTheFileChangedFailsAndTellsWhere()
    {
        var writer = Plug("eWriterPro2 32", DeviceEnumType.em_eWriterPro2_32);
        var file = OpenNew("MCU32-F64K");
        Assert.Equal(0, agent.ExecuteWriterAction(ref file.pInfo, "DownloadFile", ref writer, true));
        Assert.Equal(0, agent.ExecuteWriterAction(ref file.pInfo, "Program", ref writer));
        Assert.Equal(0, agent.ExecuteWriterAction(ref file.pInfo, "Verify", ref writer));

        var rom = ProgramRom(file);
        // XOR with 0xFF flips all eight bits, so this byte always differs from what was
        // programmed.
        rom[0x10] ^= 0xFF;
        SetProgramRom(file, rom);
        // The changed file is downloaded again, so Verify compares the chip against it. The error
        // text gives the changed address as eight hex digits.
        Assert.Equal(0, agent.ExecuteWriterAction(ref file.pInfo, "DownloadFile", ref writer, true));
        int ret = agent.ExecuteWriterAction(ref file.pInfo, "Verify", ref writer);

        Assert.NotEqual(0, ret);
        Assert.Contains("0x00000010", agent.GetLastErrorMessage(ret));
    }

    // Document management (MenuViewModel.OpenDocumentManageView): the writer's flash lists each
    // downloaded file; "ResetWriterFlash" empties it.
    [Fact]
    public void DownloadedFileIsListedInTheWriterFlashUntilItIsReset()
    {
        var writer = Plug("eWriterPro2", DeviceEnumType.em_eWriterPro2_8);
        var file = OpenNew("MCU8-MTP4K");
        // A unique temporary name keeps runs apart. Its file name is the one expected in the
        // listing.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mtp");
        try
        {
            // The file is saved before the download so that it has the name the writer flash then
            // lists.
            Assert.True(IC_Manager_Agent.SaveFile(ref file.pInfo, path));
            Assert.Equal(0, agent.ExecuteWriterAction(ref file.pInfo, "DownloadFile", ref writer, true));

            // In this mode, the flash listing is returned as text that
            // DocumentManageViewModel.init parses. IsHT8 selects the field layout that includes
            // the check code.
            Assert.Equal(0, agent.ExecuteWriterAction(ref writer, "ReadWriterFlash", "MessageSimpleMode=True", out string text));
            var vm = new DocumentManageViewModel { IsHT8 = true };
            vm.init(null, text, "eWriterPro2(0007)");
            Assert.Equal(new[] { "0|MCU8-MTP4K|" + Path.GetFileName(path) }, vm.DocList.Select(d => $"{d.DocPosition}|{d.IC}|{d.FileName}"));

            Assert.Equal(0, agent.ExecuteWriterAction(ref writer, "ResetWriterFlash", null, out _));
            // The return value is not checked here. Only the listing after the reset matters.
            agent.ExecuteWriterAction(ref writer, "ReadWriterFlash", "MessageSimpleMode=True", out text);
            vm.init(null, text, "eWriterPro2(0007)");
            Assert.Empty(vm.DocList);
        }
        finally
        {
            File.Delete(path);
        }
    }

    // CheckFW asks in check-only mode before each action; the firmware update dialogs flash a file.
    [Fact]
    public void FirmwareIsCurrentForTheOpenedIcAndAnUpdateFromAFileIsAccepted()
    {
        var writer = Plug("eWriterPro2", DeviceEnumType.em_eWriterPro2_8);
        var file = OpenNew("MCU8-MTP4K");
        // In check-only mode, WMD_UpdateFirmware returns 0 when the writer's firmware suits the
        // opened IC.
        Assert.True(IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref file.pInfo, true));
        Assert.Equal(0, Writer_Manager_Agent.WMD_UpdateFirmware(ref writer, ref file.pInfo));

        string fw = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_0110.hex");
        // The content is a lone Intel HEX end-of-file record. The name ends in "_0110", the
        // version field the update code reads.
        File.WriteAllText(fw, ":00000001FF");
        try
        {
            Assert.Equal(0, Writer_Manager_Agent.WMD_UpdateFirmwareEx(ref writer, fw, writer.DeviceType));
        }
        finally
        {
            File.Delete(fw);
        }
        // The file has been deleted by now, so the same update must fail.
        Assert.NotEqual(0, Writer_Manager_Agent.WMD_UpdateFirmwareEx(ref writer, fw, writer.DeviceType));
    }

    [Fact]
    public void LastErrorMessageTellsWhyAnActionFailed()
    {
        var writer = Plug("eLinkPro2", DeviceEnumType.em_eLinkPro2);
        // The writer is removed, so its handle is unknown to the library. Dispose removes it again
        // and ignores that result.
        WMD_Stub_RemoveWriter(writer.DeviceHandle);
        var ic = OpenedIc();

        int ret = agent.ExecuteWriterAction(ref ic, "Program", ref writer);

        Assert.NotEqual(0, ret);
        Assert.Contains("Writer not found", agent.GetLastErrorMessage(ret));
    }
}
