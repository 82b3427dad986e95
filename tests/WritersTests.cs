using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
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
    // Document management: the writer's "ReadWriterFlash" text is a stride, then that many fields
    // per stored file (slot, IC, file, package, CRC); the slot is shown one less.
    [Fact]
    public void DocumentManageRowsFromWriterTextWithoutCheckCode()
    {
        var vm = new DocumentManageViewModel();

        vm.init(null, "5, 1,HT66F0185,a.mtp,16NSOP,1A2B, 4,HT66F0195,b.otp,20SSOP,3C4D", "eWriterPro(0007)");

        Assert.Equal(new[] { "0|HT66F0185|a.mtp|16NSOP|1A2B|", "3|HT66F0195|b.otp|20SSOP|3C4D|" },
            vm.DocList.Select(d => $"{d.DocPosition}|{d.IC}|{d.FileName}|{d.Package}|{d.StrCRCorCheckSum}|{d.StrCheckCode}"));
        Assert.Equal("CRC", vm.Str);
        Assert.Equal(new[] { "eWriterPro(0007)" }, vm.WriterList);
        Assert.Equal(0, vm.WriterIndex);
    }

    // An 8-bit writer (MenuViewModel sets IsHT8 for e-WriterPro2 8 and the 8-bit gang writer) adds
    // a sixth field, the check code, and the column shows a checksum instead of a CRC.
    [Fact]
    public void DocumentManageRowsFromHT8WriterTextWithCheckCode()
    {
        var vm = new DocumentManageViewModel { IsHT8 = true };

        vm.init(null, "6,2,HT66F0185,a.mtp,16NSOP,1A2B,55AA,7,HT66F0195,b.otp,20SSOP,3C4D,0F0F", "eWriterPro2(0007)");

        Assert.Equal(new[] { "1|HT66F0185|a.mtp|16NSOP|1A2B|55AA", "6|HT66F0195|b.otp|20SSOP|3C4D|0F0F" },
            vm.DocList.Select(d => $"{d.DocPosition}|{d.IC}|{d.FileName}|{d.Package}|{d.StrCRCorCheckSum}|{d.StrCheckCode}"));
        Assert.Equal(Lang.CheckSum, vm.Str);
    }
}
