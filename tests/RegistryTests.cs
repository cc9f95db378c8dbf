/*
 * Checks JuxWinReg's storage for connections, favorites, config settings and registration. Each
 * test writes under its own "xunit-" name, reads the values back through properties or ref
 * parameters, and deletes them so the next run starts clean. The favorite saved with the default
 * flag is the one getDefaultFavorite returns, until it is saved without the flag or deleted.
 */
using System.IO;
using Xunit;

namespace JuxtapposeFREE.Tests
{
    public class RegistryTests
    {
        private readonly JuxWinReg registry = new JuxWinReg();

        [Fact]
        public void SavesReadsListsAndDeletesConnection()
        {
            // The password is saved already encrypted, yet CnnPass below must hold the plain text.
            // So getConnection hands it back decrypted.
            string secret = new JxtEncryption().EncryptString("s3cr}t", "");
            registry.SaveCnnSetting("xunit-cnn", JuxWinReg.CnnSettings.server, "db.local");
            registry.SaveCnnSetting("xunit-cnn", JuxWinReg.CnnSettings.initialCatalog, "sales");
            registry.SaveCnnSetting("xunit-cnn", JuxWinReg.CnnSettings.engine, "1");
            registry.SaveCnnSetting("xunit-cnn", JuxWinReg.CnnSettings.usr, "ann");
            registry.SaveCnnSetting("xunit-cnn", JuxWinReg.CnnSettings.pass, secret);
            // trusted is saved as the text "False" and read back as the bool CnnTrusted.
            registry.SaveCnnSetting("xunit-cnn", JuxWinReg.CnnSettings.trusted, "False");
            registry.SaveCnnSetting("xunit-cnn", JuxWinReg.CnnSettings.port, "1433");
            Assert.Contains("xunit-cnn", registry.ConnectionList());

            registry.getConnection("xunit-cnn");
            Assert.Equal(new[] { "xunit-cnn", "db.local", "sales", "1", "ann", "s3cr}t", "1433" },
                new[] { registry.CnnName, registry.CnnServer, registry.InitialCatalog, registry.CnnEngine, registry.CnnUsr, registry.CnnPass, registry.CnnPort });
            Assert.False(registry.CnnTrusted);

            registry.deleteConnection("xunit-cnn");
            Assert.DoesNotContain("xunit-cnn", registry.ConnectionList());
            registry.getConnection("xunit-cnn");
            // Reading a deleted name does not throw. It leaves CnnEngine at "-1".
            Assert.Equal("-1", registry.CnnEngine);
        }

        [Fact]
        public void SavesReadsListsAndDeletesFavorite()
        {
            // The arguments line up with getFavorite's ref list: connection and query A,
            // connection and query B, key columns, ignored columns, default flag, sheet A, sheet
            // B, then the two DSN flags. A null sheet A comes back as "".
            registry.SaveFavorite("xunit-fav", "cnnA", "select 1", "cnnB", "select 2", "id", "note", false, null, "Sheet1", false, true);
            Assert.Contains("xunit-fav", registry.FavoriteList());
            // Each local starts with a value different from the one saved (sheetA "x", isDefault
            // and dsnA true, dsnB false). A pass therefore shows that getFavorite overwrote each
            // one.
            string cnnA = "", queryA = "", cnnB = "", queryB = "", keys = "", ignore = "", sheetA = "x", sheetB = "";
            bool isDefault = true, dsnA = true, dsnB = false;
            registry.getFavorite("xunit-fav", ref cnnA, ref queryA, ref cnnB, ref queryB, ref keys, ref ignore, ref isDefault, ref sheetA, ref sheetB, ref dsnA, ref dsnB);
            Assert.Equal(new[] { "cnnA", "select 1", "cnnB", "select 2", "id", "note", "", "Sheet1" }, new[] { cnnA, queryA, cnnB, queryB, keys, ignore, sheetA, sheetB });
            Assert.Equal(new[] { false, false, true }, new[] { isDefault, dsnA, dsnB });

            registry.deleteFavorite("xunit-fav");
            Assert.DoesNotContain("xunit-fav", registry.FavoriteList());
        }

        [Fact]
        public void DefaultFavoriteIsSetThenClearedBySavingOrDeleting()
        {
            // Saving the same name again with the flag false clears the default. Deleting a
            // default favorite clears it as well.
            registry.SaveFavorite("xunit-default", "a", "q", "b", "q", "", "", true, "", "", false, false);
            Assert.Equal("xunit-default", registry.getDefaultFavorite());
            registry.SaveFavorite("xunit-default", "a", "q", "b", "q", "", "", false, "", "", false, false);
            Assert.Equal("", registry.getDefaultFavorite());

            registry.SaveFavorite("xunit-default", "a", "q", "b", "q", "", "", true, "", "", false, false);
            registry.deleteFavorite("xunit-default");
            Assert.Equal("", registry.getDefaultFavorite());
        }

        [Fact]
        public void SavesAndReadsSetting()
        {
            // The earlier value is kept here and saved back at the end, so the stored
            // configuration ends as it began.
            string before = registry.GetConfigSetting(JuxWinReg.ConfigSettings.CaseSensitive);
            registry.SaveConfigSetting(JuxWinReg.ConfigSettings.CaseSensitive, "Y");
            Assert.Equal("Y", registry.GetConfigSetting(JuxWinReg.ConfigSettings.CaseSensitive));
            registry.SaveConfigSetting(JuxWinReg.ConfigSettings.CaseSensitive, before);
        }

        [Fact]
        public void StoresRegistrationAndReadsMachineGuid()
        {
            registry.SetJuxtapposeFREESN("xunit-guid", "xunit-serial");
            Assert.Equal("xunit-serial", registry.GetJuxtapposeFREESN());
            Assert.Equal("xunit-guid", registry.GetRegisteredGUID());
            // Empty strings reset the registration this test wrote.
            registry.SetJuxtapposeFREESN("", "");

            // The native GUID must equal the contents of /etc/machine-id with surrounding
            // whitespace trimmed.
            Assert.Equal(File.ReadAllText("/etc/machine-id").Trim(), registry.GetNativeGUID());
        }
    }
}
