using System;
using System.IO;
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Model;
using HOPE5000.ViewModels;
using Xunit;

public class WritersTests
{
    // The firmware update dialog (internal and other writers): selecting a writer finds the newest
    // firmware file of its type and shows its version, the four characters after the last "_".
    [Fact]
    public void WriterFirmwareNewestVersionShown()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory + @"HSystem\WriterFW\e-Writer32\";
        Directory.CreateDirectory(dir);
        try
        {
            foreach (var name in new[] { "eWriter32_0102.hex", "eWriter32_0110.hex", "eWriter32_0101.hex", "eWriter32_0200.bin" })
                File.WriteAllText(Path.Combine(dir, name), "");
            var writer = new ManagerType.WriterInformationStruct { DeviceName = "e-Writer32", DeviceType = ManagerType.DeviceEnumType.em_eWriter32 };
            var vm = new InternalUpdateFwViewModel { WriterList = new BindableCollection<WriterInfoModel> { new WriterInfoModel(writer, false) } };

            vm.WriterSelectIndex = 0;

            Assert.Equal("0110", vm.NewestFWFileVersion);
            Assert.EndsWith(":0110)", vm.FWVersionStr);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // The group writer base board's firmware: GroupWriter.UpdateFirmware flashes the last file of
    // GetFWFileList, and MenuViewModel.UpdateGroupWriterFW shows its version.
    [Fact]
    public void GroupWriterFirmwareNewestIsLast()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory + @"HSystem\WriterFW\G-ICPB00540\";
        Directory.CreateDirectory(dir);
        try
        {
            foreach (var name in new[] { "G-ICPB00540_0102.hex", "G-ICPB00540_0110.hex", "G-ICPB00540_0101.hex", "G-ICPB00540_0200.txt", "Other_0300.hex" })
                File.WriteAllText(Path.Combine(dir, name), "");

            var files = GroupWriter.GetFWFileList();

            Assert.Equal(3, files.Count);
            string newest = files[files.Count - 1];
            Assert.Equal("0110", newest.Substring(newest.LastIndexOf('_') + 1, 4));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
