/*
 * Tests Properties by saving through one instance and reading through fresh ones, all against the
 * one settings file. The checks cover string and enum keys, typed and untyped reads, what a
 * missing key gives, the static save event, reloading from the file on each read, and encrypted
 * values. The tests run one at a time so that no test sees another's file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// All Properties share the one Settings.config beside the assembly.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalnelio.WebFillerLite.Configuration.Tests
{
    public enum Key { UserName, Password }

    public class PropertiesTests
    {
        public PropertiesTests()
        {
            // Each test starts with no settings file, so saves from earlier tests do not leak in.
            // File.Delete does not throw when the file is already gone.
            File.Delete(new Properties().SettingsPath);
        }

        [Fact]
        public void StringKeysAreSavedAndReadBack()
        {
            Properties properties = new Properties();
            properties.SetSetting("name", "alice");
            properties.SetSetting("count", 3);
            properties.SetSetting("state", FormWindowState.Maximized);
            properties.Save();

            Properties read = new Properties();
            Assert.Equal("alice", read.GetSetting("name"));
            Assert.Equal(3, read.GetSetting<int>("count"));
            Assert.Equal(FormWindowState.Maximized, read.GetSetting<FormWindowState>("state"));
            // A missing key gives null from the untyped read and default(int), that is 0, from the
            // typed one.
            Assert.Null(read.GetSetting("missing"));
            Assert.Equal(0, read.GetSetting<int>("missing"));
        }

        [Fact]
        public void EnumKeysAreSavedUnderTheMemberName()
        {
            Properties properties = new Properties();
            properties.SetSetting(Key.UserName, "alice");
            properties.Save();

            Properties read = new Properties();
            Assert.Equal("alice", read.GetSetting<string>(Key.UserName));
            // The enum key Key.UserName can also be read back with the plain string "UserName".
            Assert.Equal("alice", read.GetSetting("UserName"));
        }

        [Fact]
        public void SaveRaisesOnSave()
        {
            object sender = null;
            EventHandler handler = (s, e) => sender = s;
            Properties properties = new Properties();
            // OnSave is static, so the handler is removed in finally; otherwise it would stay
            // attached and fire during later tests.
            Properties.OnSave += handler;
            try
            {
                properties.Save();
            }
            finally
            {
                Properties.OnSave -= handler;
            }
            // The event's sender is expected to be the instance whose Save was called.
            Assert.Same(properties, sender);
        }

        [Fact]
        public void AlwaysLoadFromFileSeesLaterSaves()
        {
            // Both instances are built before the file holds "name". Only the one with
            // alwaysLoadFromFile is expected to see the later save.
            Properties reloading = new Properties(alwaysLoadFromFile: true);
            Properties plain = new Properties();
            Properties other = new Properties();
            other.SetSetting("name", "alice");
            other.Save();

            Assert.Equal("alice", reloading.GetSetting("name"));
            Assert.Null(plain.GetSetting("name"));
        }

        [Fact]
        public void ValuesInMemoryWinOverTheFileOnReload()
        {
            Properties reloading = new Properties(alwaysLoadFromFile: true);
            // This value is set in memory before the other instance saves "theirs", and the read
            // expects the in-memory value to win.
            reloading.SetSetting("name", "mine");
            Properties other = new Properties();
            other.SetSetting("name", "theirs");
            other.Save();

            Assert.Equal("mine", reloading.GetSetting("name"));
        }

        [Fact]
        public void EncryptedSettingsAreStoredAsCipherAndReadBackWithTheKey()
        {
            Properties properties = new Properties("the key");
            properties.SetSetting("password", "secret", true);
            properties.SetSetting(Key.Password, "hidden", true);
            properties.Save();

            string file = File.ReadAllText(properties.SettingsPath);
            // Encrypted values are expected as element text wrapped in xxx markers, with neither
            // plaintext anywhere in the file.
            Assert.Matches(">xxx.+xxx<", file);
            Assert.DoesNotContain("secret", file);
            Assert.DoesNotContain("hidden", file);
            // A new instance with the same key is expected to decrypt both values, whether they
            // were stored under a string key or an enum key.
            Properties read = new Properties("the key");
            Assert.Equal("secret", read.GetSetting("password"));
            Assert.Equal("hidden", read.GetSetting<string>(Key.Password));
        }
    }
}
