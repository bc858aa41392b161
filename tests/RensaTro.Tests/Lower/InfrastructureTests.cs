/*
 * Tests for infrastructure helpers: a zip round trip through ZipHelper, unzipping an archive whose
 * first entry is empty, a DES encrypt and decrypt round trip, and NetworkHelp.Post against a local
 * HttpListener that sends a chunked reply. The zip tests each work in a new folder under
 * TestData.Home named with a GUID, so runs do not share files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ELLEDEX.Infrastructure;
using ICSharpCode.SharpZipLib.Zip;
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
            // Non-ASCII text plus 5000 more characters give the round trip a payload larger than a
            // few bytes.
            var text = "{\"name\":\"导图\"}" + new string('x', 5000);
            File.WriteAllText(source, text);
            var zip = Path.Combine(dir, "map.zip");

            // The entry name differs from the source name; only the extracted file's content is
            // checked.
            ZipHelper.GetInstance().ZipFile(source, zip, "content.json");
            var outDir = Path.Combine(dir, "out");
            var files = ZipHelper.GetInstance().UnZip(zip, outDir);

            Assert.Single(files);
            Assert.Equal(text, File.ReadAllText(files[0]));
        }

        [Fact]
        public void ZipHelperUnzipsTheEntriesAfterAnEmptyOne()
        {
            var dir = Path.Combine(TestData.Home, "zip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var zip = Path.Combine(dir, "map.xmind");
            using (var zs = new ZipOutputStream(File.Create(zip)))
            {
                // A Stored entry with size and CRC zero is written with no data before the real
                // entry.
                zs.PutNextEntry(new ZipEntry("empty.txt") { CompressionMethod = CompressionMethod.Stored, Size = 0, Crc = 0 });
                zs.PutNextEntry(new ZipEntry("content.json"));
                var data = System.Text.Encoding.UTF8.GetBytes("{}");
                zs.Write(data, 0, data.Length);
            }

            var files = ZipHelper.GetInstance().UnZip(zip, Path.Combine(dir, "out"));

            // Assert.Single also shows that the empty entry produces no file in the returned list.
            Assert.Equal("{}", File.ReadAllText(Assert.Single(files)));
        }

        [Fact]
        public void DesEncryptRoundTripsAndHidesTheText()
        {
            var secret = DESEncrypt.Encrypt("token-123");
            // The ciphertext must differ from the plain text and still decrypt back to it.
            Assert.NotEqual("token-123", secret);
            Assert.Equal("token-123", DESEncrypt.Decrypt(secret));
        }

        [Fact]
        public void NetworkPostReadsAChunkedReply()
        {
            // Port 0 makes the OS pick a free port, and the listener is stopped at once so
            // HttpListener can bind that port.
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                listener.BeginGetContext(ar =>
                {
                    var response = listener.EndGetContext(ar).Response;
                    // Chunked encoding sends the body without a Content-Length header.
                    response.SendChunked = true;
                    var body = System.Text.Encoding.UTF8.GetBytes("{\"code\":0}");
                    response.OutputStream.Write(body, 0, body.Length);
                    response.Close();
                }, null);
                string result = null, state = null;

                // The callback's third argument is the status as a string, and the asserts assume
                // the callback ran before Post returned.
                new NetworkHelp().Post(url, new Dictionary<string, string>(), (progress, text, s) => { result = text; state = s; });

                Assert.Equal("200", state);
                Assert.Equal("{\"code\":0}", result);
            }
        }
    }
}
