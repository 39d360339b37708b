using System;
using System.Collections.Generic;
using System.IO;
using EvreLin.IPCUtility;
using EvreLin.PicasaSync;
using Google.GData.Photos;
using Google.YouTube;
using PicasaUtility;
using Xunit;
using YoutubeSyncApp;

namespace Google.Tests
{
    public class PicasaYoutubeTests : IDisposable
    {
        private readonly GoogleStoreFixture m_store = new GoogleStoreFixture();

        public void Dispose()
        {
            m_store.Dispose();
        }

        [Fact]
        public void ReturnCodesOfEachCallerMapToTheirSyncErrors()
        {
            Assert.Equal(0, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS));
            Assert.Equal(0x4000, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL));
            Assert.Equal(0x4007, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_STORE_NOT_PUBLIC));
            Assert.Equal(0x4008, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.VIDEO, ENUM_ALRIRIO_RETURN_CODE.CODE_YOUTUBE2RUN));
            Assert.Equal(0x4003, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT));
            Assert.Equal(0x04, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.VIDEO, ENUM_ALRIRIO_RETURN_CODE.CODE_INTERNET_FAIL));
            Assert.Equal(0x400F, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.E_PICASA_EXCEED_QUOTA));
            Assert.Equal(0x400B, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.E_OUT_OF_MEMORY));
            Assert.Equal(0x4006, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.CONTACT, (ENUM_ALRIRIO_RETURN_CODE)11));
            Assert.Equal(0x17, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.FILE_NOT_FOUND));
            Assert.Equal(0xFFF, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.UNKNOWN_CONFLICT));
        }

        [Fact]
        public void AlbumsOfThePhotoFoldersAreMadeWithThePrivacyChosenAndChanged()
        {
            string root = Path.Combine(m_store.Root, "Pictures");
            Directory.CreateDirectory(Path.Combine(root, "Trip"));
            Dictionary<string, PhotoItem> albums;
            Assert.Equal(0, PicasaUtility.PicasaUtility.GetAlbumList(GoogleStoreFixture.User, GoogleStoreFixture.Password, root, out albums));
            Assert.Equal(String.Empty, albums["Trip"].strSelfUri);

            albums["Trip"].ALBUM_Access = ENUM_ALBUM_ACCESS.PRIVATE;
            Assert.Equal(0, PicasaUtility.PicasaUtility.SetAlbumList(GoogleStoreFixture.User, GoogleStoreFixture.Password, albums));
            PicasaUtility.PicasaUtility.GetAlbumList(GoogleStoreFixture.User, GoogleStoreFixture.Password, root, out albums);
            Assert.Equal(ENUM_ALBUM_ACCESS.PRIVATE, albums["Trip"].ALBUM_Access);
            Assert.NotEqual(String.Empty, albums["Trip"].strSelfUri);

            albums["Trip"].ALBUM_Access = ENUM_ALBUM_ACCESS.UNLISTED;
            Assert.Equal(0, PicasaUtility.PicasaUtility.SetAlbumList(GoogleStoreFixture.User, GoogleStoreFixture.Password, albums));
            PicasaUtility.PicasaUtility.GetAlbumList(GoogleStoreFixture.User, GoogleStoreFixture.Password, root, out albums);
            Assert.Equal(ENUM_ALBUM_ACCESS.PROTECTED, albums["Trip"].ALBUM_Access);
        }

        [Fact]
        public void APhotoIsUploadedToTheDropBoxReadBackAndDeleted()
        {
            PicasaAPI picasa = new PicasaAPI();
            string token;
            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.SUCCESS, picasa.Connect(GoogleStoreFixture.User, GoogleStoreFixture.Password, out token));
            string file = Path.Combine(m_store.Root, "beach.jpg");
            File.WriteAllBytes(file, new byte[] { 9, 8, 7 });
            string albumId, photoId;
            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.SUCCESS, picasa.UploadPhoto(null, file, out albumId, out photoId));

            PicasaEntry album = new PicasaEntry();
            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.SUCCESS, picasa.GetAlbum(picasa.GetDefaultAlbumSelfUri(), ref album));
            Assert.Equal("Drop Box", album.Title.Text);
            List<PicasaEntry> photos;
            picasa.GetPhotos(albumId, out photos);
            Assert.Single(photos);
            Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(picasa.GetPhotoToFile(photos[0].Title.Text, photos[0])));

            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.SUCCESS, picasa.DeletePhoto(albumId, photoId));
            picasa.GetPhotos(albumId, out photos);
            Assert.Empty(photos);
        }

        [Fact]
        public void AVideoIsUploadedListedAndDeletedAndAWrongPasswordIsRefused()
        {
            string token;
            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.CODE_LOGIN_FAIL, new YoutubeAPI().Connect(GoogleStoreFixture.User, "wrong", out token));

            YoutubeAPI youtube = new YoutubeAPI();
            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS, youtube.Connect("alice", GoogleStoreFixture.Password, out token));
            string file = Path.Combine(m_store.Root, "clip.mp4");
            File.WriteAllBytes(file, new byte[] { 5 });
            string videoId;
            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS, youtube.UploadVideo("Clip", null, true, file, out videoId));
            List<Video> videos;
            youtube.GetVideos(out videos);
            Assert.Equal(videoId, videos[0].VideoId);
            Assert.Equal("Clip", videos[0].Title);
            // A new instance picks the session up again from the saved token.
            YoutubeAPI restored = new YoutubeAPI();
            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS, restored.Connect(token));
            restored.GetVideos(out videos);
            Assert.Equal(videoId, videos[0].VideoId);
            string youtubeId;
            youtube.GetYoutubeID(out youtubeId);
            Assert.Equal("alice", youtubeId);

            Assert.Equal(ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS, youtube.DeleteVideo(videoId));
            youtube.GetVideos(out videos);
            Assert.Null(videos);
        }
    }
}
