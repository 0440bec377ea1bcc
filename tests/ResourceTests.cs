/*
 * xUnit tests for the resource library. Each test instance gets its own temporary folder, deleted
 * in Dispose. The tests build bitmaps and files in that folder and send them through ResourcesRW,
 * ImageReader or BinaryFormatter. They check item order, name lookups, disposal on Remove and
 * Clear, GB2312 decoding, and which types a load refuses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Xunit;

namespace UIResourceLibCS.Tests
{
    /// <summary>
    /// 库外的资源子类：记录是否被释放
    /// </summary>
    public class ProbeResc : RescBase
    {
        /// <summary>
        /// Dispose sets this, so a test can tell whether the collection disposed the item when it
        /// took it out.
        /// </summary>
        public bool Disposed;

        public override void Dispose()
        {
            Disposed = true;
        }
    }

    public class ResourceTests : IDisposable
    {
        private const string CHINESE_INI = "[界面]\r\n标题=资源测试\r\n";

        /// <summary>
        /// xUnit builds a new instance for every test, so the GUID gives each test a separate
        /// folder.
        /// </summary>
        private readonly string m_strDir = Path.Combine(Path.GetTempPath(), "UIResourceLibCS." + Guid.NewGuid().ToString("N"));
        private readonly ResourcesRW m_rw = new ResourcesRW();

        public ResourceTests()
        {
            Directory.CreateDirectory(m_strDir);
        }

        public void Dispose()
        {
            // DirectoryNotFoundException derives from IOException, so a folder that is already
            // gone or locked never fails the test.
            try { Directory.Delete(m_strDir, true); } catch (IOException) { }
        }

        private string NewPath(string strName)
        {
            // The GUID keeps every file distinct; strName is only the extension, so "res" gives
            // "<guid>.res".
            return Path.Combine(m_strDir, Guid.NewGuid().ToString("N") + "." + strName);
        }

        private static Bitmap MakeBitmap(int iWidth, int iHeight, Color color)
        {
            Bitmap bmp = new Bitmap(iWidth, iHeight);
            for (int x = 0; x < iWidth; ++x)
                for (int y = 0; y < iHeight; ++y)
                    bmp.SetPixel(x, y, (x == 0 && y == 0) ? Color.White : color);
            return bmp;
        }

        private static void AssertPixels(Image img, int iWidth, int iHeight, Color color)
        {
            // Fails unless the image is a Bitmap, and returns it already cast for the pixel
            // checks.
            Bitmap bmp = Assert.IsAssignableFrom<Bitmap>(img);
            Assert.Equal(new Size(iWidth, iHeight), bmp.Size);
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
            // Only the two opposite corners are compared; a flipped or recoloured image fails one
            // of them.
            Assert.Equal(color.ToArgb(), bmp.GetPixel(iWidth - 1, iHeight - 1).ToArgb());
        }

        /// <summary>
        /// 建一个含三种图像、一个 GB2312 配置文件和若干无关文件的目录
        /// </summary>
        private string MakeFolder()
        {
            string strDir = Path.Combine(m_strDir, "pack");
            Directory.CreateDirectory(Path.Combine(strDir, "sub"));
            using (Bitmap bmp = MakeBitmap(3, 2, Color.Red)) bmp.Save(Path.Combine(strDir, "Logo.png"), ImageFormat.Png);
            using (Bitmap bmp = MakeBitmap(4, 5, Color.Blue)) bmp.Save(Path.Combine(strDir, "back.bmp"), ImageFormat.Bmp);
            // JPEG is lossy, so the tests check this image's presence and size but never its
            // pixels.
            using (Bitmap bmp = MakeBitmap(8, 8, Color.Green)) bmp.Save(Path.Combine(strDir, "photo.jpg"), ImageFormat.Jpeg);
            // It sits in a subfolder, and the expected count of four means subfolders are not
            // scanned.
            using (Bitmap bmp = MakeBitmap(2, 2, Color.Black)) bmp.Save(Path.Combine(strDir, "sub", "inner.png"), ImageFormat.Png);
            // Stored as GB2312 bytes, so a test can prove the loader decodes that encoding back to
            // exactly CHINESE_INI.
            File.WriteAllBytes(Path.Combine(strDir, "ui.ini"), Encoding.GetEncoding("GB2312").GetBytes(CHINESE_INI));
            File.WriteAllText(Path.Combine(strDir, "readme.txt"), "text");
            // A file with no extension whose content is "png", expected to be skipped like
            // readme.txt.
            File.WriteAllText(Path.Combine(strDir, "noext"), "png");
            return strDir;
        }

        private static List<RescBase> Items(ResourceData res)
        {
            List<RescBase> lstItems = new List<RescBase>();
            foreach (RescBase node in res)
                lstItems.Add(node);
            return lstItems;
        }

        [Fact]
        public void CreateData_PacksImagesThenSettingsAndSkipsTheRest()
        {
            ResourceData res = m_rw.CreateData(MakeFolder());

            List<RescBase> lstItems = Items(res);
            // The three top-level images plus ui.ini; inner.png, readme.txt and noext are expected
            // to be left out.
            Assert.Equal(4, lstItems.Count);
            List<string> lstImages = new List<string>();
            for (int i = 0; i < 3; ++i)
            {
                RescImage img = Assert.IsType<RescImage>(lstItems[i]);
                Assert.NotNull(img.Img);
                lstImages.Add(img.FileName + img.FileExt);
            }
            // Images must come before the config, but their order among themselves is not fixed,
            // so they are sorted first. Ordinal order puts "Logo" before "back" because 'L' (0x4C)
            // is below 'b' (0x62).
            lstImages.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { "Logo.png", "back.bmp", "photo.jpg" }, lstImages);
            RescConfig config = Assert.IsType<RescConfig>(lstItems[3]);
            Assert.Equal("ui", config.FileName);
            Assert.Equal(CHINESE_INI, config.ConfigData);
            res.Clear();

            // A missing folder is expected to give an empty collection, not an exception.
            Assert.Equal(0, m_rw.CreateData(Path.Combine(m_strDir, "missing")).Count);
        }

        [Fact]
        public void SaveToFile_ThenLoadFromFile_KeepsEveryItem()
        {
            ResourceData res = m_rw.CreateData(MakeFolder());
            string strFile = NewPath("res");
            m_rw.SaveToFile(strFile, res);

            ResourceData loaded = m_rw.LoadFromFile(strFile);

            Assert.Equal(res.Count, loaded.Count);
            // Items are compared by index, so the saved order must survive the round trip.
            for (int i = 0; i < res.Count; ++i)
            {
                Assert.Equal(res[i].GetType(), loaded[i].GetType());
                Assert.Equal(res[i].FileName, loaded[i].FileName);
                Assert.Equal(res[i].FileExt, loaded[i].FileExt);
                if (loaded[i] is RescImage)
                    Assert.Equal(((RescImage)res[i]).Img.Size, ((RescImage)loaded[i]).Img.Size);
            }
            // "logo" finds "Logo.png", so image lookup ignores case and the extension.
            AssertPixels(loaded.GetImage("logo"), 3, 2, Color.Red);
            AssertPixels(loaded.GetImage("back"), 4, 5, Color.Blue);
            Assert.Equal(CHINESE_INI, loaded.GetConfigFileStream().ConfigData);
            res.Clear();
            loaded.Clear();
        }

        [Fact]
        public void LoadFromFile_RefusesTypesOutsideTheBinderAndForeignResources()
        {
            string strFile = NewPath("res");
            using (FileStream fs = new FileStream(strFile, FileMode.Create))
                new BinaryFormatter().Serialize(fs, new List<string> { "x" });
            // GetBaseException is used because the SerializationException may reach the caller
            // wrapped in another exception.
            Exception ex = Assert.ThrowsAny<Exception>(() => m_rw.LoadFromFile(strFile));
            Assert.IsType<SerializationException>(ex.GetBaseException());
            Assert.Contains("Type not allowed", ex.GetBaseException().Message);

            ResourceData res = new ResourceData();
            res.Add(new ProbeResc { FileName = "probe", FileExt = ".x" });
            strFile = NewPath("res");
            // Saving a subclass the library does not define is expected to work; only loading it
            // fails, with a different message.
            m_rw.SaveToFile(strFile, res);
            ex = Assert.ThrowsAny<Exception>(() => m_rw.LoadFromFile(strFile));
            Assert.IsType<SerializationException>(ex.GetBaseException());
            Assert.Contains("Unknown resource type", ex.GetBaseException().Message);
        }

        [Fact]
        public void Lookups_MatchNamesAndGiveNullWhenAbsent()
        {
            ResourceData res = m_rw.CreateData(MakeFolder());

            AssertPixels(res.GetImage("LOGO"), 3, 2, Color.Red);
            // A name that includes its extension is not expected to match.
            Assert.Null(res.GetImage("logo.png"));
            // "ui" names a config item, so the image lookup must skip it.
            Assert.Null(res.GetImage("ui"));
            Assert.Equal("ui", res.GetConfigFileStream().FileName);
            // The indexer gives null on both sides of the valid range instead of throwing.
            Assert.Null(res[-1]);
            Assert.Null(res[res.Count]);
            res.Clear();

            ResourceData imagesOnly = new ResourceData();
            // The config lookup returns null when no RescConfig is present.
            imagesOnly.Add(new RescImage { FileName = "a", Img = new Bitmap(1, 1) });
            Assert.Null(imagesOnly.GetConfigFileStream());
        }

        [Fact]
        public void RemoveAndClear_DisposeWhatTheyTakeOut()
        {
            ResourceData res = new ResourceData();
            ProbeResc first = new ProbeResc { FileName = "item" };
            ProbeResc second = new ProbeResc { FileName = "item" };
            ProbeResc other = new ProbeResc { FileName = "other" };
            RescImage blank = new RescImage { FileName = "blank" };
            res.Add(blank);
            res.Add(first);
            res.Add(second);
            res.Add(other);

            // Remove is case-sensitive, unlike GetImage, so "ITEM" takes nothing out.
            res.Remove("ITEM");
            Assert.Equal(4, res.Count);
            // Only the first of the two "item" entries is removed and disposed; its twin keeps its
            // place and stays alive.
            res.Remove("item");
            Assert.Equal(new RescBase[] { blank, second, other }, Items(res));
            Assert.True(first.Disposed);
            Assert.False(second.Disposed);

            // Clear disposes whatever is left, and must not fail on blank, whose Img was never
            // set.
            res.Clear();
            Assert.Equal(0, res.Count);
            Assert.True(second.Disposed && other.Disposed);
        }

        [Fact]
        public void RescConfigLoadFromFile_DecodesGb2312AndKeepsNameWhenUnreadable()
        {
            string strFile = NewPath("ini");
            File.WriteAllBytes(strFile, Encoding.GetEncoding("GB2312").GetBytes(CHINESE_INI));
            RescConfig config = new RescConfig();
            config.LoadFromFile(strFile);
            Assert.Equal(CHINESE_INI, config.ConfigData);

            string strMissing = Path.Combine(m_strDir, "gone.ini");
            // An unreadable path leaves ConfigData null, but the name and extension still come
            // from the path.
            config.LoadFromFile(strMissing);
            Assert.Null(config.ConfigData);
            Assert.Equal("gone", config.FileName);
            Assert.Equal(".ini", config.FileExt);

            ResourceData res = new ResourceData();
            res.Add(config);
            string strRes = NewPath("res");
            m_rw.SaveToFile(strRes, res);
            RescConfig loaded = m_rw.LoadFromFile(strRes).GetConfigFileStream();
            // A null ConfigData survives saving and loading, and the name does too.
            Assert.Null(loaded.ConfigData);
            Assert.Equal("gone", loaded.FileName);
        }

        [Fact]
        public void ImageReaderLoadFromFile_ReadsAnImageDataFileThatRemoveAndClearEdit()
        {
            ImageData data = new ImageData();
            data.Add(new RescImage { FileName = "Icon", FileExt = ".png", Img = MakeBitmap(3, 3, Color.Red) });
            data.Add(new RescImage { FileName = "bar", FileExt = ".bmp", Img = MakeBitmap(5, 1, Color.Blue) });
            string strFile = NewPath("img");
            using (FileStream fs = new FileStream(strFile, FileMode.Create))
                new BinaryFormatter().Serialize(fs, data);

            ImageData loaded = new ImageReader().LoadFromFile(strFile);

            AssertPixels(loaded.GetImage("icon"), 3, 3, Color.Red);
            AssertPixels(loaded.GetImage("BAR"), 5, 1, Color.Blue);
            Assert.Null(loaded.GetImage("none"));

            ProbeResc removed = new ProbeResc { FileName = "probe" };
            ProbeResc kept = new ProbeResc { FileName = "probe" };
            loaded.Add(removed);
            loaded.Add(kept);
            // ImageData's Remove is case-sensitive too, so "Probe" leaves removed untouched.
            loaded.Remove("Probe");
            Assert.False(removed.Disposed);
            loaded.Remove("probe");
            Assert.True(removed.Disposed);
            Assert.False(kept.Disposed);
            loaded.Clear();
            Assert.True(kept.Disposed);
            // After Clear no lookup succeeds, even for an image that was loaded.
            Assert.Null(loaded.GetImage("icon"));
            data.Clear();
        }

        [Fact]
        public void ImageReaderLoadFromStream_ReadsWhatRescImageWrote()
        {
            // A bare SerializationInfo with no formatter tests SaveToStream and LoadFromStream as
            // a pair.
            SerializationInfo info = new SerializationInfo(typeof(ImageData), new FormatterConverter());
            RescImage img = new RescImage { FileName = "a", FileExt = ".png", Img = MakeBitmap(2, 3, Color.Green) };
            img.SaveToStream(info, 7);

            ImageReader reader = new ImageReader();
            reader.LoadFromStream(info, 7);

            AssertPixels(reader.Img, 2, 3, Color.Green);
            // Index 0 was never written, so reading with it is expected to throw
            // SerializationException; the save and load index must match.
            Assert.Throws<SerializationException>(() => reader.LoadFromStream(info, 0));
            img.Dispose();
            reader.Dispose();
        }
    }
}
