/*
 * Checks shared extension helpers on their edge cases: string coercion and parsing, binary stream
 * round trips and copies, sparse integer ranges, the expiring in-memory cache, formatting helpers,
 * and zip extraction reporting to a RunningTask. The copy tests pick sizes that hit full chunks, a
 * remainder, an empty source and short reads. The zip test works in a temporary directory that a
 * finally block deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Xunit;

namespace ModuleShared.Tests
{
    /// <summary>
    /// Byte-backed, so when written as an enum it takes one byte; the int-backed Difficulty takes
    /// four.
    /// </summary>
    public enum SmallCode : byte { Ok = 7 }

    public enum Grade { A, D }

    public class UtilityTests
    {
        private class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }

            /// <summary>
            /// Returns at most 100 bytes per Read, whatever count is requested, to test copiers
            /// against short reads.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 100));
        }

        [Fact]
        public void StringsCoerceIntoTypes()
        {
            Assert.Equal("text", "text".CoerceInto<string>());
            Assert.True("yes".CoerceInto<bool>());
            Assert.Equal(42, "42".CoerceInto<int>());
            Assert.Equal(Difficulty.Hard, "hard".CoerceInto<Difficulty>());
            // Enums coerce from a case-insensitive name or from a numeric string, with 1 giving
            // Hard.
            Assert.Equal(Difficulty.Hard, "1".CoerceInto<Difficulty>());
            // Numbers are read as Unix seconds: 86400 is one day after the epoch, compared in
            // local time, whether bare or wrapped in Date(...).
            DateTime secondDay = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(secondDay, "86400".CoerceInto<DateTime>());
            Assert.Equal(secondDay, "Date(86400)".CoerceInto<DateTime>());
            Assert.Equal(new Version(1, 2, 3), "1.2.3".CoerceInto<Version>());
            Guid id = Guid.NewGuid();
            Assert.Equal(id, id.ToString().CoerceInto<Guid>());
            Assert.Equal(new Uri("https://example.org/a"), "https://example.org/a".CoerceInto<Uri>());
            Assert.Equal(IPAddress.Parse("10.0.0.1"), "10.0.0.1".CoerceInto<IPAddress>());
            Assert.Equal(new List<int> { 1, 2 }, "[1,2]".CoerceInto<List<int>>());
            Assert.Equal(Grade.D, "d".CoerceInto<Grade>());
            // JSON array text coerces into arrays as well as lists; an unparseable Guid throws
            // ArgumentException.
            Assert.Equal(new[] { 1, 2, 3 }, "[1,2,3]".CoerceInto<int[]>());
            Assert.Throws<ArgumentException>(() => "not-a-guid".CoerceInto<Guid>());

            Assert.All(new[] { "on", "YES", "true", "1", "y" }, v => Assert.True(v.GetBool()));
            // Any word outside the accepted true set, such as maybe, reads as false.
            Assert.All(new[] { "off", "no", "false", "0", "n", "maybe", "" }, v => Assert.False(v.GetBool()));
            Assert.Equal("Game Player Name", "GamePlayerName".DeCamelCase());
            // A run of capitals stays one word until the capital that starts the next word, so
            // IPAddress splits after the P.
            Assert.Equal("IP Address", "IPAddress".DeCamelCase());
            Assert.Equal("red text", "\u001b[31mred\u001b[0m text".StripANSI());
            // Private-mode sequences such as ?25l and two-character ESC = sequences are stripped
            // too.
            Assert.Equal("hidden cursor back", "\u001b[?25lhidden cursor back".StripANSI());
            Assert.Equal("keypad mode", "\u001b=keypad mode".StripANSI());
        }

        [Fact]
        public async Task StreamsRoundTripAndCopy()
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            writer.WriteUTF8NT("héllo");
            writer.Write(SmallCode.Ok);
            writer.Write((Enum)Difficulty.Hard);
            writer.Flush();
            // héllo is 6 UTF-8 bytes, plus a 1-byte terminator, 1 byte for SmallCode and 4 for
            // Difficulty: 12 in all.
            Assert.Equal(Encoding.UTF8.GetByteCount("héllo") + 1 + 1 + 4, buffer.Length);
            buffer.Position = 0;
            BinaryReader reader = new BinaryReader(buffer);
            Assert.Equal("héllo", reader.ReadUTF8NT());
            Assert.Equal(7, reader.ReadByte());
            // Enums are written as their underlying value, so Hard reads back as the int 1.
            Assert.Equal(1, reader.ReadInt32());

            Assert.Equal("line one\nline two", new MemoryStream(Encoding.UTF8.GetBytes("line one\nline two")).ReadToEnd());
            Assert.Equal("async text", await new MemoryStream(Encoding.UTF8.GetBytes("async text")).ReadToEndAsync());

            byte[] data = new byte[1000];
            // A fixed seed keeps the payload the same on every run.
            new Random(1).NextBytes(data);
            MemoryStream buffered = new MemoryStream();
            new MemoryStream(data).BufferedCopyTo(buffered, 64, 2);
            Assert.Equal(data, buffered.ToArray());

            MemoryStream doubled = new MemoryStream();
            // 1000 bytes through a 64-byte buffer makes 15 full chunks and a 40-byte remainder.
            new MemoryStream(data).CopyToDoubleBuffered(doubled, 64);
            Assert.Equal(data, doubled.ToArray());
            MemoryStream exact = new MemoryStream();
            // 640 bytes is exactly ten chunks, so no partial last chunk occurs.
            new MemoryStream(data, 0, 640).CopyToDoubleBuffered(exact, 64);
            Assert.Equal(data.Take(640), exact.ToArray());
            MemoryStream empty = new MemoryStream();
            new MemoryStream().CopyToDoubleBuffered(empty, 64);
            Assert.Equal(0, empty.Length);
            MemoryStream trickled = new MemoryStream();
            // Filling the 640-byte buffer takes several 100-byte reads, so a short read must not
            // be taken as the end.
            new TrickleStream(data).CopyToDoubleBuffered(trickled, 640);
            Assert.Equal(data, trickled.ToArray());
        }

        [Fact]
        public void SparseRangesParseEditAndPrint()
        {
            SparseRange range = new SparseRange();
            // Hyphen and colon both mark ranges, and semicolon and comma both separate items;
            // output uses colon and semicolon.
            Assert.True(range.TryAddRanges("1-3;5,7:9"));
            Assert.Equal("1:3;5;7:9", range.ToString());
            Assert.True(range.Contains(2));
            Assert.False(range.Contains(4));
            // Next gives the smallest member above its argument, or -1 when there is none, as for
            // 9.
            Assert.Equal(5, range.Next(3));
            Assert.Equal(5, range.Next(4));
            Assert.Equal(-1, range.Next(9));

            Assert.True(range.TryRemoveRanges("2;8-9"));
            // Removing 2 splits 1:3 into 1 and 3; removing 8-9 leaves 7 alone.
            Assert.Equal("1;3;5;7", range.ToString());
            range.RemoveAll(new[] { 1, 3 });
            Assert.Equal("5;7", range.ToString());
            Assert.True(SparseRange.TryParse("10-11", out SparseRange other));
            range.AddRanges(other);
            Assert.Equal("5;7;10:11", range.ToString());

            // Reversed bounds, non-numbers and a range with two separators are all rejected, for
            // removal as well.
            Assert.False(SparseRange.TryParse("6-4", out _));
            Assert.False(SparseRange.TryParse("six", out _));
            Assert.False(range.TryAddRanges("1-2-3"));
            Assert.False(range.TryRemoveRanges("9-8"));
        }

        [Fact]
        public void CacheEntriesExpireAndInvalidate()
        {
            using InMemoryCache<string, int> cache = new InMemoryCache<string, int>();
            cache.Add("kept", 1);
            // A 1 ms lifetime and the 20 ms sleep expire this entry, while the one added without a
            // lifetime stays.
            cache.Add("brief", 2, TimeSpan.FromMilliseconds(1));
            Thread.Sleep(20);
            Assert.True(cache.TryGetValue("kept", out int kept));
            Assert.Equal(1, kept);
            Assert.False(cache.TryGetValue("brief", out _));
            // Invalidate drops an entry that has not expired.
            cache.Invalidate("kept");
            Assert.False(cache.TryGetValue("kept", out _));
        }

        [Fact]
        public void GeneralExtensionsFormatAndDescribe()
        {
            // Placeholders with no dictionary entry are left as written.
            Assert.Equal("Hello Bob, {missing}", "Hello {name}, {missing}".FormatFrom(new Dictionary<string, string> { { "name", "Bob" } }));
            // With the flag, values are HTML-encoded and unknown members become empty; without it,
            // as below, values stay raw.
            Assert.Equal("&lt;b&gt; x3 ", new { Name = "<b>", Count = 3 }.MergeMembersIntoFormat("{{Name}} x{{Count}} {{Missing}}", true));
            Assert.Equal("<b>", new { Name = "<b>" }.MergeMembersIntoFormat("{{Name}}"));

            // Link-local IPv6 counts as private, while the address just past the upper end of the
            // 172 private block does not.
            Assert.All(new[] { "10.1.2.3", "172.16.0.1", "172.31.255.255", "192.168.1.1", "fe80::1" }, a => Assert.True(IPAddress.Parse(a).IsPrivateNetwork()));
            Assert.All(new[] { "172.32.0.1", "8.8.8.8", "2001:db8::1" }, a => Assert.False(IPAddress.Parse(a).IsPrivateNetwork()));

            // Trailing zero components are dropped from the displayed version.
            Assert.Equal("1.2", new Version(1, 2, 0, 0).ToDisplayString());
            Assert.Equal("1.2.3", new Version(1, 2, 3).ToDisplayString());
            Assert.Equal("1.2.3.4", new Version(1, 2, 3, 4).ToDisplayString());

            // A line is a 7-digit hex offset, then hex byte pairs grouped two per word and padded
            // to 39 columns, two spaces, and the printable characters, with others shown as dots.
            Assert.Equal("0000000: " + "4142 00".PadRight(39) + "  AB." + Environment.NewLine, new byte[] { 0x41, 0x42, 0x00 }.Dump());
            Assert.Equal("", new byte[0].Dump());
            // Generic arguments print by their short CLR names inside angle brackets.
            Assert.Equal("Dictionary<String, List<Int32>>", typeof(Dictionary<string, List<int>>).GetFriendlyTypeName());
        }

        [Fact]
        public async Task ZipsExtractAndReportToTheirTask()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string zipPath = Path.Combine(root, "archive.zip");
                // Storing without compression leaves entry text as plain bytes in the file, so the
                // test can find and alter it below.
                using (ZipFile zip = new ZipFile { CompressionLevel = Ionic.Zlib.CompressionLevel.None })
                {
                    zip.AddEntry("alpha.txt", "alpha contents");
                    zip.AddEntry("docs/beta.txt", "beta contents");
                    zip.Save(zipPath);
                }

                NullRunningTasksManager manager = new NullRunningTasksManager();
                RunningTask extracting = manager.CreateTask("Extract");
                using (ZipFile zip = ZipFile.Read(zipPath))
                    await zip.ExtractAllAsync(Path.Combine(root, "all"), task: extracting);
                Assert.Equal(TaskState.Finished, extracting.State);
                Assert.Equal("beta contents", File.ReadAllText(Path.Combine(root, "all", "docs", "beta.txt")));

                // Only entries that pass the predicate are written, and they keep their folder
                // paths.
                using (ZipFile zip = ZipFile.Read(zipPath))
                    await zip.ExtractMultipleAsync(e => e.FileName.StartsWith("docs/"), Path.Combine(root, "some"), ExtractExistingFileAction.OverwriteSilently);
                Assert.True(File.Exists(Path.Combine(root, "some", "docs", "beta.txt")));
                Assert.False(File.Exists(Path.Combine(root, "some", "alpha.txt")));

                byte[] bytes = File.ReadAllBytes(zipPath);
                int at = bytes.AsSpan().IndexOf(Encoding.ASCII.GetBytes("alpha contents"));
                // Inverting one stored content byte makes extracting that entry fail.
                bytes[at] ^= 0xFF;
                File.WriteAllBytes(zipPath, bytes);
                RunningTask failing = manager.CreateTask("Extract broken");
                using (ZipFile zip = ZipFile.Read(zipPath))
                    await zip.ExtractAllAsync(Path.Combine(root, "broken"), task: failing);
                // Given a task, the failure is recorded on it with a fixed message instead of
                // being thrown.
                Assert.Equal(TaskState.Failed, failing.State);
                Assert.Equal("Error extracting archive", failing.StateMessage);
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    // Without a task the ZipException reaches the caller, and the archive's
                    // ZipErrorAction is left as Throw.
                    await Assert.ThrowsAnyAsync<ZipException>(() => zip.ExtractAllAsync(Path.Combine(root, "untracked")));
                    Assert.Equal(ZipErrorAction.Throw, zip.ZipErrorAction);
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
