// The project pages' persisted lists: recent files and ICs (XmlPersisterManger, DataService), the
// writer-setting history rows (XmlPersister with HistoryDocWriterSettingModel texts, as
// ProjectRecentViewModel and SettingModel use them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HOPE5000.Core;
using HOPE5000.Data;
using HOPE5000.Model;
using HOPE5000.Util;
using Syvadex.Util;
using UICoreFramework.Util;
using Xunit;

public class ProjectsTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly string oldFolder = XmlPersisterManger.Folder;

    public ProjectsTests()
    {
        XmlPersisterManger.Folder = Path.Combine(dir, "AppData");
    }

    public void Dispose()
    {
        XmlPersisterManger.Folder = oldFolder;
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    [Fact]
    public void RecentFilesAreKeptNewestFirstAtMostTenAndCanBeRemoved()
    {
        var service = new DataService();
        Assert.Empty(service.GetRecentFiles());

        for (int i = 0; i < 12; i++)
            XmlPersisterManger.InsertFile($@"C:\proj\f{i}.hex");
        XmlPersisterManger.InsertFile(@"C:\PROJ\F3.HEX");   // same file in other letter case moves to the front

        var files = service.GetRecentFiles();
        Assert.Equal(10, files.Count);
        Assert.Equal(@"C:\proj\f3.hex", files[0].FileFullPath);
        Assert.Equal("f3.hex", files[0].FileName);
        Assert.Equal(@"C:\proj", files[0].FilePath);
        Assert.Equal(new[] { "f11", "f10", "f9", "f8", "f7", "f6", "f5", "f4", "f2" },
            files.Skip(1).Select(f => Path.GetFileNameWithoutExtension(f.FileName)));

        XmlPersisterManger.RemoveFile(@"C:\proj\F11.hex");
        Assert.DoesNotContain(service.GetRecentFiles(), f => f.FileName == "f11.hex");
        Assert.Equal(9, service.GetRecentFiles().Count);

        XmlPersisterManger.SaveFile(new List<RecentDocModel> { new RecentDocModel(@"D:\x\a.h32", "HT32F52352") });
        var saved = service.GetRecentFiles().Single();
        Assert.Equal(@"D:\x\a.h32", saved.FileFullPath);
        Assert.Equal("HT32F52352", saved.ICName);
    }

    [Fact]
    public void RecentICsAreKeptNewestFirstAtMostTenAndCanBeRemoved()
    {
        var service = new DataService();
        for (int i = 0; i < 11; i++)
            XmlPersisterManger.InsertIC("IC" + i);
        XmlPersisterManger.InsertIC("IC5");

        Assert.Equal(new[] { "IC5", "IC10", "IC9", "IC8", "IC7", "IC6", "IC4", "IC3", "IC2", "IC1" }, service.GetRecentICName());

        XmlPersisterManger.RemoveIC("IC9");
        Assert.Equal(new[] { "IC5", "IC10", "IC8", "IC7", "IC6", "IC4", "IC3", "IC2", "IC1" }, XmlPersisterManger.LoadIC());

        XmlPersisterManger.SaveIC(new List<string> { "A", "B" });
        Assert.Equal(new[] { "A", "B" }, service.GetRecentICName());
    }

    [Fact]
    public void WriterSettingHistoryRowsSavedThenLoadedAreTheSame()
    {
        var pro2 = new HistoryDocWriterSettingModel("")
        {
            ParamType = ManagerType.emParamType.emeWriterPro2Param.ToString(),
            Open3vProgrammingFlag = true,
            BuzzerControl = 1,
            TrimRC_VDD = 3300,
            NoDetectID = true,
            UserSelectProgrammingPackage = "16NSOP-A&B=C",
        };
        var gang32 = new HistoryDocWriterSettingModel("") { ParamType = ManagerType.emParamType.emGangWriter00_32Param.ToString(), MessageSimpleMode = true };
        var rows = new List<string[]>
        {
            new[] { @"C:\proj\a.mtp", "em_eWriterPro2_8", pro2.ToString(), gang32.ToString() },
            new[] { @"C:\proj\b.h32", "", "" },
        };
        string xml = Path.Combine(dir, "History", "HistoryWriterSettingList.xml");

        XmlPersister.Save(xml, "DocSetting", new[] { "FilePath", "DefaultDevice", "Param0", "Param1" }, rows);
        var loaded = XmlPersister.Load(xml, "DocSetting", 32);

        Assert.Equal(rows, loaded);
        var back = new HistoryDocWriterSettingModel(loaded[0][2]);
        Assert.Equal("emeWriterPro2Param", back.ParamType);
        Assert.True(back.Open3vProgrammingFlag);
        Assert.Equal(1, back.BuzzerControl);
        Assert.Equal(3300, back.TrimRC_VDD);
        Assert.True(back.NoDetectID);
        Assert.False(back.ManualTrim);
        Assert.Equal("16NSOP-A&B=C", back.UserSelectProgrammingPackage);
        Assert.Equal(pro2.ToString(), back.ToString());

        // The device choices a history row implies: the row's own writer, then each parameter
        // set's writer, once each.
        var devices = new List<string> { loaded[0][1] };
        foreach (var text in loaded[0].Skip(2))
            HistoryDocWriterSettingModel.AddDeviceEnumType(devices, new HistoryDocWriterSettingModel(text).ParamType);
        Assert.Equal(new[] { "em_eWriterPro2_8", "em_GangWriter00_32" }, devices);
        Assert.Single(XmlPersister.Load(xml, "DocSetting", 1));
    }
}

// A new project made, saved and reopened through the IC_Manager_Agent calls MenuViewModel makes
// (MenuViewModel holds a MainViewModel field, whose HwndSource field Mono can't load, so the
// calls are made here in its order). ICManagerAgentTests covers the program ROM kept by a save;
// this follows the menu's own steps and the settings a user changes before saving.
public class NewProjectTests
{
    [Fact]
    public void NewProjectSavedToTempThenChangedSavedAndReopenedKeepsItsIcTypeAndUserCode()
    {
        Assert.True(Singleton<IC_Manager_Agent>.Instance.InitialICManager(IntPtr.Zero));
        string ic = Singleton<IC_Manager_Agent>.Instance.GetAllICName(ManagerType.emDriverType.emDriver8Bit).First();

        // LoadProject(ProjectAction.New, ic), MenuViewModel.cs lines 568-632: open with no path,
        // then save to the temp folder under the IC's name and the format of its file type.
        var nbitInfo = new MCU_INFO_NBIT { mcuName = ic };
        nbitInfo.pInfo = IC_Manager_Agent.OpenFile("", ref nbitInfo.mcuName, ref nbitInfo.bodyIndexInDriver);
        Assert.True(nbitInfo.pInfo.MCU_Info != IntPtr.Zero && nbitInfo.pInfo.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE);
        ManagerType.emFileType fileType = IC_Manager_Agent.GetFileType(nbitInfo.pInfo);
        string path = Path.GetTempPath() + nbitInfo.mcuName + '.' + IC_Manager_Agent.FileTypeToFormat(fileType);
        try
        {
            Assert.True(IC_Manager_Agent.SaveFile(ref nbitInfo.pInfo, path));
            object mcu = null;
            Assert.True(IC_Manager_Agent.GetMcuInfo(nbitInfo.pInfo, ref mcu));
            IC_Manager_Agent.McuInfoNBit = nbitInfo;                                     // line 691

            // UserCodeSetting (lines 1089-1150) writes an identify code into the current file.
            Assert.True(IC_Manager_Agent.GetMcuInfo(IC_Manager_Agent.McuInfoNBit.pInfo, out MCU_INFO_8BIT.MCU_Info_8Bit info));
            info.OptionInfo.UserCodeType = MCU_INFO_8BIT.emUserCodeType.emIdentifyCode;
            Array.Clear(info.OptionInfo.UserCode, 0, info.OptionInfo.UserCode.Length);
            info.OptionInfo.UserCode[0] = (byte)'A';
            Assert.True(IC_Manager_Agent.UpdateMcuInfo(ref IC_Manager_Agent.McuInfoNBit.pInfo, ref info, true));

            // SaveProject -> SaveFile(currentfilepath), lines 802-813; CloseFile releases, line 1941.
            Assert.True(IC_Manager_Agent.SaveFile(ref IC_Manager_Agent.McuInfoNBit.pInfo, path));
            IC_Manager_Agent.ReleaseData(ref IC_Manager_Agent.McuInfoNBit.pInfo);

            // LoadProject(ProjectAction.Open, path), lines 568-661: no IC name given, the file names it.
            var opened = new MCU_INFO_NBIT { mcuName = "" };
            opened.pInfo = IC_Manager_Agent.OpenFile(path, ref opened.mcuName, ref opened.bodyIndexInDriver);
            Assert.Equal(ic, opened.mcuName);
            Assert.Equal(ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE, opened.pInfo.InfoType);
            Assert.Equal(fileType, IC_Manager_Agent.GetFileType(opened.pInfo));
            Assert.True(IC_Manager_Agent.GetMcuInfo(opened.pInfo, out MCU_INFO_8BIT.MCU_Info_8Bit back));
            Assert.Equal(MCU_INFO_8BIT.emUserCodeType.emIdentifyCode, back.OptionInfo.UserCodeType);
            Assert.Equal(info.OptionInfo.UserCode, back.OptionInfo.UserCode);
            IC_Manager_Agent.ReleaseData(ref opened.pInfo);
        }
        finally
        {
            IC_Manager_Agent.McuInfoNBit = new MCU_INFO_NBIT();
            File.Delete(path);
        }
    }
}
