// Writer_Manager_Agent through the HSystem\WriterManager.dll stand-in (stubs/native/WriterManager.c),
// whose test hooks plug and unplug the writers the device side reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using HOPE5000.Core;
using Xunit;
using static HOPE5000.Core.ManagerType;

public class WriterManagerAgentTests : IDisposable
{
    const string Dll = @"HSystem\WriterManager.dll";
    [DllImport(Dll)] static extern IntPtr WMD_Stub_AddWriter(ref WriterInformationStruct writer);
    [DllImport(Dll)] static extern int WMD_Stub_RemoveWriter(IntPtr handle);
    [DllImport(Dll)] static extern void WMD_Stub_SetSupportWriters(uint types);

    readonly Writer_Manager_Agent agent = Writer_Manager_Agent.Instance;
    readonly List<IntPtr> plugged = new List<IntPtr>();

    WriterInformationStruct Plug(string name, DeviceEnumType type, DeviceEnumSubType subType = DeviceEnumSubType.em_StandardFW)
    {
        var w = new WriterInformationStruct { DeviceName = name, DeviceType = type, DeviceSubType = subType, DeviceID = new byte[20] };
        w.DeviceID[19] = 7;
        w.DeviceHandle = WMD_Stub_AddWriter(ref w);
        plugged.Add(w.DeviceHandle);
        return w;
    }

    static MCU_INFO OpenedIc() => new MCU_INFO { InfoType = emMCU_InfoType.MCU_INFO_8BIT_TYPE, MCU_Info = new IntPtr(0x1000) };

    public void Dispose()
    {
        plugged.ForEach(h => WMD_Stub_RemoveWriter(h));
        WMD_Stub_SetSupportWriters(0);
        agent.IsBusy = false;
    }

    [Fact]
    public void ConnectedDevicesOfTheTypesAskedSortedAndOtherDevicesOnlyDropsStandardAndLite()
    {
        Plug("eLinkPro2", DeviceEnumType.em_eLinkPro2, DeviceEnumSubType.em_eLinkPro2Others);
        Plug("eWriterPro2", DeviceEnumType.em_eWriterPro2_8);
        Plug("e-Link8 Lite", DeviceEnumType.em_eWriterPro2_8, DeviceEnumSubType.em_eLink8_Lite);
        Plug("BX", DeviceEnumType.em_BX_Writer);
        uint types = (uint)(DeviceEnumType.em_eLinkPro2 | DeviceEnumType.em_eWriterPro2_8);

        Assert.Equal(new[] { "e-Link8 Lite(0007)", "eLinkPro2(0007)", "eWriterPro2(0007)" },
            agent.GetSupportAndConnectedDevice(false, types).Select(w => w.Name));
        Assert.Equal(new[] { "eLinkPro2(0007)" }, agent.GetSupportAndConnectedDevice(true, types).Select(w => w.Name));
        Assert.Empty(agent.GetSupportAndConnectedDevice(false, 0));
    }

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
        Assert.Empty(agent.GetSupportAndConnectedDevice(new MCU_INFO_NBIT { pInfo = OpenedIc() }));
    }

    [Fact]
    public void ExecuteWriterActionIsRefusedWhileBusy()
    {
        var writer = Plug("eLinkPro2", DeviceEnumType.em_eLinkPro2);
        var ic = OpenedIc();

        agent.IsBusy = true;
        Assert.Equal(-1, agent.ExecuteWriterAction(ref ic, "Program", ref writer));
        agent.IsBusy = false;
        Assert.NotEqual(-1, agent.ExecuteWriterAction(ref ic, "Program", ref writer));
        Assert.False(agent.IsBusy);
    }

    [Fact]
    public void LastErrorMessageTellsWhyAnActionFailed()
    {
        var writer = Plug("eLinkPro2", DeviceEnumType.em_eLinkPro2);
        WMD_Stub_RemoveWriter(writer.DeviceHandle);
        var ic = OpenedIc();

        int ret = agent.ExecuteWriterAction(ref ic, "Program", ref writer);

        Assert.NotEqual(0, ret);
        Assert.Contains("Writer not found", agent.GetLastErrorMessage(ret));
    }
}
