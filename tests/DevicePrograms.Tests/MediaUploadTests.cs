using System;
using System.IO;
using System.Data.SqlServerCe;
using Xunit;

namespace DevicePrograms.Tests
{
    /// <summary>PicasaSyncApp and YoutubeSyncApp: the partnership's new photos and videos are uploaded once.</summary>
    public class MediaUploadTests : IDisposable
    {
        private readonly DevicePhone m_phone = new DevicePhone();
        private readonly string m_media;

        public MediaUploadTests()
        {
            m_media = Path.Combine(m_phone.Root, "media");
            Directory.CreateDirectory(Path.Combine(m_media, "2024"));
            File.WriteAllText(Path.Combine(m_media, "beach.jpg"), "photo");
            File.WriteAllText(Path.Combine(m_media, "2024", "hill.png"), "photo");
            File.WriteAllText(Path.Combine(m_media, "notes.txt"), "text");
            File.WriteAllText(Path.Combine(m_media, "2024", "trip.mp4"), "video");
        }

        public void Dispose()
        {
            m_phone.Dispose();
        }

        /// <summary>The uploads kept by the Google store's service of that host.</summary>
        private int Uploads(string host)
        {
            string folder = Path.Combine(m_phone.Root, "google", host);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.media", SearchOption.AllDirectories).Length : 0;
        }

        private string Partnership()
        {
            return m_phone.AddPartnership(p =>
            {
                p.m_strSyncPhoto = "True";
                p.m_strSyncPhotoPath = m_media;
                p.m_strSyncVideo = "True";
                p.m_strSyncVideoPath = m_media;
            });
        }

        [Fact]
        public void PicasaSyncAppUploadsOnlyNewPhotosIntoTheAlbumItMade()
        {
            string guid = Partnership();
            DevicePhone.Run("PicasaSyncApp", guid);
            Assert.Equal(2, Uploads("picasaweb.google.com"));
            Assert.Equal(new[] { "2:0:0", "2:1:1", "2:1:1", "2:2:0" }, m_phone.TakeReports());
            string album = (string)m_phone.Setting("PhotoAlbumSyncId");
            Assert.NotEmpty(album);

            File.WriteAllText(Path.Combine(m_media, "pier.gif"), "photo");
            DevicePhone.Run("PicasaSyncApp", guid);
            Assert.Equal(3, Uploads("picasaweb.google.com"));
            Assert.Equal(new[] { "2:0:0", "2:1:1", "2:2:0" }, m_phone.TakeReports());
            Assert.Equal(album, m_phone.Setting("PhotoAlbumSyncId"));
            Assert.Equal("0", m_phone.Setting("LastSyncResult"));
        }

        [Fact]
        public void YoutubeSyncAppMakesTheMissingTableAndUploadsOnlyNewVideos()
        {
            string guid = Partnership();
            new SqlCeEngine("Data Source = " + Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), guid + ".sdf")).CreateDatabase();
            DevicePhone.Run("YoutubeSyncApp", guid);
            Assert.Equal(1, Uploads("gdata.youtube.com"));
            Assert.Equal(new[] { "3:0:0", "3:1:1", "3:2:0" }, m_phone.TakeReports());

            File.WriteAllText(Path.Combine(m_media, "dive.wmv"), "video");
            DevicePhone.Run("YoutubeSyncApp", guid);
            Assert.Equal(2, Uploads("gdata.youtube.com"));
            Assert.Equal(new[] { "3:0:0", "3:1:1", "3:2:0" }, m_phone.TakeReports());
            Assert.NotEmpty((string)m_phone.Setting("YoutubeID"));
        }

        [Fact]
        public void WithoutAKnownPartnershipNothingIsSentAndARefusedSignInEndsTheSync()
        {
            foreach (string program in new[] { "PicasaSyncApp", "YoutubeSyncApp" })
            {
                DevicePhone.Run(program);
                DevicePhone.Run(program, Guid.NewGuid().ToString());
                Assert.Empty(m_phone.TakeReports());
            }

            string guid = Partnership();
            m_phone.ChangeGooglePassword();
            DevicePhone.Run("PicasaSyncApp", guid);
            Assert.Equal(new[] { "2:0:0", "2:2:1" }, m_phone.TakeReports());
            DevicePhone.Run("YoutubeSyncApp", guid);
            Assert.Equal(new[] { "3:0:0", "3:2:1" }, m_phone.TakeReports());
            Assert.Equal("1", m_phone.Setting("LastSyncResult"));
            Assert.Equal(0, Uploads("picasaweb.google.com") + Uploads("gdata.youtube.com"));
        }
    }
}
