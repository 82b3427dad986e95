// GroupWriter's writer enumeration through the HSystem\Writers\GroupWriters.dll stand-in
// (stubs/native/GroupWriters.c), whose test hooks connect and disconnect writers.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using HOPE5000.Core;
using Xunit;
using static HOPE5000.Core.ManagerType;

public class GroupWriterTests
{
    /// <summary>
    /// Both externs come from this library: AddWriter returns a handle for the connected writer,
    /// and RemoveWriter takes that handle back to disconnect it.
    /// </summary>
    const string Dll = @"HSystem\Writers\GroupWriters.dll";
    [DllImport(Dll)] static extern IntPtr GWD_Stub_AddWriter(ref WriterInformationStruct writer);
    [DllImport(Dll)] static extern int GWD_Stub_RemoveWriter(IntPtr handle);

    static IntPtr Connect(string name)
    {
        // The writer has the gang-writer type that the second InitialGroupWriter call selects, and
        // a DeviceID of 20 zero bytes.
        var w = new WriterInformationStruct { DeviceName = name, DeviceType = DeviceEnumType.em_GangWriter00_8, DeviceID = new byte[20] };
        return GWD_Stub_AddWriter(ref w);
    }

    [Fact]
    public void WritersAreListedOnceAGroupWriterTypeIsInitialisedAndFollowDeviceChanges()
    {
        var group = GroupWriter.Instance;
        // B connects before A, but the list that comes back has A first, so its order does not
        // follow connection order.
        var b = Connect("G-B");
        var a = Connect("G-A");

        // With the eWriterPro type selected, none of the gang-type writers are listed.
        group.InitialGroupWriter(IntPtr.Zero, (uint)DeviceEnumType.em_eWriterPro);
        Assert.Empty(group.UpdateDevice());

        group.InitialGroupWriter(IntPtr.Zero, (uint)DeviceEnumType.em_GangWriter00_8);
        Assert.Equal(new[] { "G-A", "G-B" }, group.UpdateDevice().Select(w => w.Name));

        GWD_Stub_RemoveWriter(a);
        // The device-changed callback is called directly with zero arguments, and the next
        // UpdateDevice reflects the removal of A.
        GroupWriter.GWD_OnDeviceChanged(IntPtr.Zero, IntPtr.Zero);
        Assert.Equal(new[] { "G-B" }, group.UpdateDevice().Select(w => w.Name));
        GWD_Stub_RemoveWriter(b);
    }
}
