using System;
using EvreLin;
using Microsoft.Win32;
using Xunit;

namespace Google.Tests
{
    public class RegistryHandleTests
    {
        private const string PCAccounts = @"Software\Alririo\EvreLin\PCEvreLin";
        private const string Profiles = @"Software\Alririo\EvreLin\ServiceProfile";

        [Fact]
        public void APartnershipsPasswordIsStoredEncodedAndReadBack()
        {
            CSyncPartnership partnership = new CSyncPartnership();
            partnership.m_strAccountName = "ann" + Guid.NewGuid().ToString("N") + "@gmail.com";
            partnership.m_strPassword = "pa55 w\u00f6rd";
            RegistryHandle.AddPartnership(partnership);
            string guid = null;
            using (RegistryKey profiles = Registry.CurrentUser.OpenSubKey(Profiles))
            {
                foreach (string name in profiles.GetSubKeyNames())
                {
                    using (RegistryKey profile = profiles.OpenSubKey(name))
                    {
                        if (partnership.m_strAccountName.Equals(profile.GetValue("Account")))
                        {
                            guid = name;
                            Assert.NotEqual(partnership.m_strPassword, profile.GetValue("Password"));
                        }
                    }
                }
            }
            try
            {
                Assert.Equal(partnership.m_strPassword, RegistryHandle.GetPartnership(guid).m_strPassword);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(Profiles + "\\" + guid);
            }
        }

        [Fact]
        public void AnAccountThatAPCSyncsIsFoundUnderItsGoogleSpelling()
        {
            string pc = "test-" + Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PCAccounts + "\\" + pc))
            {
                key.SetValue("annlee@gmail.com", "");
            }
            try
            {
                Assert.True(RegistryHandle.IsInPCSyncAccounts("Ann.Lee+work@gmail.com"));
                Assert.True(RegistryHandle.IsInPCSyncAccounts("annlee"));
                Assert.False(RegistryHandle.IsInPCSyncAccounts("bo@gmail.com"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(PCAccounts + "\\" + pc);
            }
        }
    }
}
