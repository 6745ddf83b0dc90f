using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using Brimerix.Swig.common;
using Brimerix.UiCommon;
using Xunit;

namespace WebPhoneClient.Tests
{
    public class UiCommonTests : IDisposable
    {
        /// <summary>
        /// xUnit makes an instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "uicommon-" + Guid.NewGuid());

        public UiCommonTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Logger and Common are static, so they are reset for the tests that follow.
            Logger.Enabled = false;
            Logger.LoggerImpl = null;
            Common.log_level = level_enum_spdlog.info;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StringUtilsShapeText()
        {
            Assert.Equal("", StringUtils.EmptyIfNull(null));
            // Runs of more than two line breaks collapse to two.
            Assert.Equal("a\n\nb", StringUtils.RemoveExcessiveLineBreaks("a\n\n\n\n\nb"));
            // Lines are split on "\n" and joined with Environment.NewLine.
            Assert.Equal("b" + Environment.NewLine + "c", StringUtils.GetLastLines(2, "a\nb\nc"));
            Assert.Equal("a" + Environment.NewLine + "b", StringUtils.GetFirstLines(2, "a\nb\nc"));
            // Only the first and last names give initials.
            Assert.Equal("FL", StringUtils.GetInitialsForName("First Middle Last"));
            // A name with no letters gives an empty string, not an exception.
            Assert.Equal("", StringUtils.GetInitialsForName(","));
            Assert.Equal("10.12.5237", StringUtils.GetFullVersion());
        }

        [Fact]
        public void StringSearchUtilSplitsAndMatchesWords()
        {
            Assert.Equal(new[] { "Hello", "world" }, StringSearchUtil.SplitToSeperatedWords("Hello, world"));
            Assert.Equal(new[] { "abc", "123" }, StringSearchUtil.splitToSeperateWordsNumbers("abc123"));
            Assert.True(StringSearchUtil.ContainsAllWords("john smith", new[] { "Sm", "jo" }));
            Assert.False(StringSearchUtil.ContainsAllWords("john smith", new[] { "jo", "x" }));
            // A search word may run across the space between words.
            Assert.True(StringSearchUtil.ContainsAllWords("ab cd", new[] { "abc" }));
            // An empty word list is no match.
            Assert.False(StringSearchUtil.ContainsAllWords("john", new string[0]));
            Assert.True(StringSearchUtil.IsKoreanCharacter('한'));
            Assert.False(StringSearchUtil.IsKoreanCharacter('a'));
            Assert.True(StringSearchUtil.IsChineseCharacter('中'));
            Assert.False(StringSearchUtil.IsChineseCharacter('한'));
            Assert.Equal("ㅎㅏㄴㄱㅜㄱ", StringSearchUtil.DecomposeKoreanSyllabels("한국"));
        }

        [Theory]
        [InlineData("1.2.3-beta", new[] { 1, 2, 3 })]
        [InlineData(null, new[] { 0 })]
        [InlineData("garbage", new[] { 0 })]
        public void VersionParserReadsTheLeadingNumbers(string version, int[] expected)
        {
            Assert.Equal(expected, new VersionParser().Parse(version));
        }

        [Fact]
        public async Task FileUtilsMoveAndDeleteFiles()
        {
            string source = Path.Combine(_folder, "a.txt"), destination = Path.Combine(_folder, "b.txt");
            File.WriteAllText(source, "content");

            await FileUtils.MoveFile(source, destination);
            Assert.False(File.Exists(source));
            Assert.Equal("content", File.ReadAllText(destination));

            await FileUtils.DeleteFileAsync(new FileInfo(destination));
            Assert.False(File.Exists(destination));
            // Deleting a file that is already gone must not throw.
            await FileUtils.DeleteFileAsync(new FileInfo(destination));

            Assert.Equal("f.txt", FileUtils.GetFileNameFromFullPath(@"C:\d\f.txt"));
            // A path ending in a separator comes back whole.
            Assert.Equal(@"C:\d\", FileUtils.GetFileNameFromFullPath(@"C:\d\"));
            Assert.Equal("txt", FileUtils.GetFileExtension("a.txt"));
            // A name that starts with its only dot has no extension.
            Assert.Null(FileUtils.GetFileExtension(".gitignore"));
            Assert.Equal("f.png", FileUtils.GetFileNameFromUri(new Uri("http://host/dir/f.png")));
            Assert.Equal("a_b", FileUtils.CleanFileNameFromIllegalChars("a/b"));
        }

        [Fact]
        public async Task FileUtilsMoveFailureKeepsTheSourceAndRethrows()
        {
            string source = Path.Combine(_folder, "a.txt");
            File.WriteAllText(source, "content");

            // A missing destination folder throws and leaves the source where it was.
            await Assert.ThrowsAnyAsync<IOException>(() => FileUtils.MoveFile(source, Path.Combine(_folder, "missing", "b.txt")));
            Assert.True(File.Exists(source));

            // A source that cannot be opened leaves the destination that was there.
            string destination = Path.Combine(_folder, "b.txt");
            File.WriteAllText(destination, "kept");
            await Assert.ThrowsAnyAsync<IOException>(() => FileUtils.MoveFile(Path.Combine(_folder, "none.txt"), destination));
            Assert.Equal("kept", File.ReadAllText(destination));
        }

        [Fact]
        public void ImageUtilsSaveAndCacheImages()
        {
            byte[] png;
            using (var bitmap = new Bitmap(2, 2))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }

            string path = ImageUtils.CacheImageToDisk(png, ImageFormat.Png, out Action delete);
            using (var saved = Image.FromFile(path))
            {
                Assert.Equal(2, saved.Width);
            }
            delete();
            Assert.False(File.Exists(path));
            // A missing folder gives false instead of throwing.
            Assert.False(ImageUtils.SaveImageDataToFile(png, Path.Combine(_folder, "missing", "x.png"), ImageFormat.Png));
            // Data that is no image fails without leaving a file.
            string notAnImage = Path.Combine(_folder, "text.png");
            Assert.False(ImageUtils.SaveImageDataToFile(new byte[] { 1, 2, 3 }, notAnImage, ImageFormat.Png));
            Assert.False(File.Exists(notAnImage));

            Assert.Equal("abcd", ImageUtils.FixBase64ForImage("ab\r\nc d"));
            Assert.Equal(96, ImageUtils.FindBestIconSize(100, 40));
            Assert.Equal(10, ImageUtils.FindBestIconSize(10, 5));
            Assert.Equal(90, ImageUtils.GetAngleTransformByRotateFlipType(RotateFlipType.Rotate90FlipNone));
        }

        [Theory]
        [InlineData(false, "[redacted]")]
        [InlineData(true, "secret")]
        public void LoggerWritesThroughSwigLoggerToTheLogFile(bool privateLogs, string expected)
        {
            Common.log_folder = _folder;
            Logger.LoggerImpl = new SwigLogger(privateLogs);
            Logger.Enabled = true;

            Logger.Log("value=" + Logger.PII("secret"));
            Logger.LoggerImpl.LogPrivate(level_enum.Info, "tag", "private value=", "secret");

            // Log lines go to the file named by Common.log_name in log_folder.
            string log = File.ReadAllText(Path.Combine(_folder, Common.log_name));
            // Each line is prefixed with the calling method's name. PII text is redacted unless
            // private logs are on.
            Assert.Contains("LoggerWritesThroughSwigLoggerToTheLogFile: value=" + expected, log);
            Assert.Contains("private value=" + expected, log);
        }

        [Fact]
        public void LoggerDropsMessagesWhileDisabledOrBelowTheLevel()
        {
            Common.log_folder = _folder;
            Logger.LoggerImpl = new SwigLogger(false);
            Logger.Log("while disabled");
            Logger.Enabled = true;
            // At warn level, Log's default level falls below the threshold, while Error still
            // passes.
            Common.log_level = level_enum_spdlog.warn;
            Logger.Log("below the level");
            Logger.Log(level_enum.Error, "an error");

            string log = File.ReadAllText(Path.Combine(_folder, Common.log_name));
            Assert.DoesNotContain("while disabled", log);
            Assert.DoesNotContain("below the level", log);
            Assert.Contains("an error", log);
        }
    }
}
