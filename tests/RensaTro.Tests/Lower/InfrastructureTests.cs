using System;
using System.IO;
using ELLEDEX.Infrastructure;
using Xunit;

namespace RensaTro.Tests.Lower
{
    public class InfrastructureTests
    {
        public InfrastructureTests() { TestData.Init(); }

        [Fact]
        public void ZipHelperZipsAFileAndUnzipsItBack()
        {
            var dir = Path.Combine(TestData.Home, "zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var source = Path.Combine(dir, "map.json");
            var text = "{\"name\":\"导图\"}" + new string('x', 5000);
            File.WriteAllText(source, text);
            var zip = Path.Combine(dir, "map.zip");

            ZipHelper.GetInstance().ZipFile(source, zip, "content.json");
            var outDir = Path.Combine(dir, "out");
            var files = ZipHelper.GetInstance().UnZip(zip, outDir);

            Assert.Single(files);
            Assert.Equal(text, File.ReadAllText(files[0]));
        }

        [Fact]
        public void DesEncryptRoundTripsAndHidesTheText()
        {
            var secret = DESEncrypt.Encrypt("token-123");
            Assert.NotEqual("token-123", secret);
            Assert.Equal("token-123", DESEncrypt.Decrypt(secret));
        }
    }
}
