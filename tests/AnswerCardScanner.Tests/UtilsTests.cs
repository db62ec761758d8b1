/*
 * Unit tests that fix the observable behavior of the scanner's utility helpers: typed
 * configuration reads, folder size measurement and size-difference formatting, and JSON and XML
 * round trips with their results on bad input. Each test builds its own inputs, and the disk test
 * writes files into a fresh folder from TestServer.
 */
using System;
using System.IO;
using AnswerCardScannerUtils;
using Xunit;

namespace AnswerCardScanner.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ConfigurationUtilsReadsTypedSettings()
        {
            Assert.Equal("AnswerCardScanner", ConfigurationUtils.GetConfig(ConfigurationName.virtualDirectory));
            Assert.Equal(2, ConfigurationUtils.GetIntConfig(ConfigurationName.ImageUploadQualityType));
            Assert.True(ConfigurationUtils.GetBoolConfig(ConfigurationName.ifShowUi));
            // A missing key is expected to yield 0 rather than throw, while reading RepetNum as an
            // int is expected to throw FormatException.
            Assert.Equal(0, ConfigurationUtils.GetIntConfig("missing"));
            Assert.Throws<FormatException>(() => ConfigurationUtils.GetIntConfig(ConfigurationName.RepetNum));
        }

        [Fact]
        public void DiskInformationSizesAFolderAndFormatsDifferences()
        {
            var folder = TestServer.NewFolder("disk");
            File.WriteAllBytes(Path.Combine(folder, "a.jpg"), new byte[1024 * 1024]);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllBytes(Path.Combine(folder, "sub", "b.jpg"), new byte[512 * 1024]);

            var info = DiskInformationUtils.GetClientHardDiskInfo(folder);

            // One MiB at the top plus half a MiB in a subfolder gives 1.5, so the size is counted
            // in megabytes and includes nested files.
            Assert.Equal(1.5, info.TotalUsedLength, 6);
            Assert.Equal("1.50M", info.ClientDataSpace);
            Assert.Equal(0, info.ClientDataSpaceGB);

            var big = new ClientHardDiskInfo { TotalUsedLength = 3072 };
            var small = new ClientHardDiskInfo { TotalUsedLength = 1024 };
            // A difference of 3072 - 1024 = 2048 is shown as 2.00G, 1536 - 1024 = 512 as 512.00M,
            // and a zero difference as plain 0M.
            Assert.Equal("2.00G", DiskInformationUtils.CalculationSize(big, small));
            Assert.Equal("512.00M", DiskInformationUtils.CalculationSize(new ClientHardDiskInfo { TotalUsedLength = 1536 }, small));
            Assert.Equal("0M", DiskInformationUtils.CalculationSize(small, small));
        }

        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void SerializeHelperRoundTripsAndReturnsDefaultOnBadInput()
        {
            var sample = new Sample { Name = "S1_1.jpg", Count = 3 };

            var fromJson = SerializeHelper.JsonToObject<Sample>(SerializeHelper.ToJSON(sample));
            var fromXml = SerializeHelper.XmlDeserialize<Sample>(SerializeHelper.XmlSerialize(sample));

            Assert.Equal("S1_1.jpg", fromJson.Name);
            Assert.Equal(3, fromXml.Count);
            // Malformed input makes both deserializers return null, the default for a class,
            // instead of throwing.
            Assert.Null(SerializeHelper.JsonToObject<Sample>("{not json"));
            Assert.Null(SerializeHelper.XmlDeserialize<Sample>("<Sample><Count>x"));
        }
    }
}
