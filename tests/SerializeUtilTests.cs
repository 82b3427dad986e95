// SerializeUtil's binary round trip, and its refusal of a file that names a type T does not declare.
using System;
using System.Collections.Generic;
using System.IO;
using HOPE5000.Util;
using Xunit;

public class SerializeUtilTests
{
    /// <summary>
    /// Saved holds a string, a list of int arrays and an object, so one round trip carries each
    /// kind of field; Tag being object lets the second half put a type into the stream that Saved
    /// itself never names.
    /// </summary>
    [Serializable]
    public class Saved
    {
        public string Name;
        public List<int[]> Blocks = new List<int[]>();
        public object Tag;
    }

    /// <summary>
    /// Foreign reaches the stream only through Tag, never through a field Saved declares.
    /// </summary>
    [Serializable]
    public class Foreign
    {
    }

    [Fact]
    public void ReadsBackWhatItWroteAndRefusesTypesTheTargetDoesNotDeclare()
    {
        string path = Path.GetTempFileName();
        try
        {
            var saved = new Saved { Name = "MCU8", Tag = 5 };
            saved.Blocks.Add(new[] { 1, 2 });
            using (var fs = new FileStream(path, FileMode.Create))
                Assert.True(SerializeUtil.Serialize(saved, fs));
            using (var fs = new FileStream(path, FileMode.Open))
            {
                Saved read = SerializeUtil.Desrialize<Saved>(fs);
                Assert.Equal("MCU8", read.Name);
                Assert.Equal(new[] { 1, 2 }, read.Blocks[0]);
                // Tag comes back boxed, so Equal compares the int 5 with the read object by value.
                Assert.Equal(5, read.Tag);
            }

            saved.Tag = new Foreign();
            // FileMode.Create truncates, so the second write replaces the first instead of
            // following it.
            using (var fs = new FileStream(path, FileMode.Create))
                SerializeUtil.Serialize(saved, fs);
            // Assert.Throws needs exactly Exception, not a subtype, and its message must carry
            // Foreign's full type name.
            using (var fs = new FileStream(path, FileMode.Open))
                Assert.Contains(typeof(Foreign).FullName, Assert.Throws<Exception>(() => SerializeUtil.Desrialize<Saved>(fs)).Message);
        }
        finally
        {
            // Runs even when an assertion fails, removing the file GetTempFileName created.
            File.Delete(path);
        }
    }
}
