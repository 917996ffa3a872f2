using System;
using REX.Common;
using Xunit;

namespace BelveTro.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void GuidDataPacking_GivesTheValuesBack_AndRefusesOutOfRange()
        {
            Guid source = Guid.NewGuid();
            Guid packed = REXGuid.SetDataToGuid(source, 1, 0x12, 0x34, 0x567);

            long type, major, minor, version;
            REXGuid.GetDataFromGuid(packed, out type, out major, out minor, out version);

            Assert.Equal(new long[] { 1, 0x12, 0x34, 0x567 }, new[] { type, major, minor, version });
            Assert.Equal(source.ToString().Substring(9), packed.ToString().Substring(9));
            Assert.Throws<Exception>(() => REXGuid.SetDataToGuid(source, 16, 0, 0, 0));
            Assert.Throws<Exception>(() => REXGuid.SetDataToGuid(source, 0, 0, 0, 0x1000));
        }
    }
}
