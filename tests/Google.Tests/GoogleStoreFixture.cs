using System;
using System.IO;
using System.Net;

namespace Google.Tests
{
    /// <summary>
    /// A fresh local Google store with two accounts (alice has every service, bob no Picasa or
    /// YouTube). Google's web host is answered by the stand-in, as the programs' configuration
    /// sets it, so the libraries' checks of www.google.com find a connection while the store is set.
    /// </summary>
    public sealed class GoogleStoreFixture : IDisposable
    {
        public const string User = "alice@gmail.com";
        public const string Password = "secret";
        public const string UserWithoutMedia = "bob@gmail.com";

        public readonly string Root;

        static GoogleStoreFixture()
        {
            WebRequest.RegisterPrefix("http://www.google.com", new Google.GData.Client.GoogleHostRequestCreator());
        }

        public GoogleStoreFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "GoogleStore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            File.WriteAllText(Path.Combine(Root, "accounts.txt"),
                User + " " + Password + "\n" + UserWithoutMedia + " pw contacts,calendar\n");
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", Root);
            Environment.SetEnvironmentVariable("POCKETOUTLOOK_STORE", Path.Combine(Root, "phone"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", null);
            Directory.Delete(Root, true);
        }
    }
}
