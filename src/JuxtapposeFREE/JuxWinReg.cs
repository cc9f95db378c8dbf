/*
 * Stores the program's settings under the current user's Software\JuxtapposeFREE registry key and
 * reads them back. Saved connections are subkeys of Connection, comparison favorites are subkeys
 * of Favorite, and DSN names are values of DSN; general options live under Settings. Writes go
 * through Registry.SetValue with full HKEY_CURRENT_USER paths, which creates missing keys, while
 * reads open keys with OpenSubKey relative to Registry.CurrentUser. getConnection loads one
 * connection into this instance's read-only properties, so it has to run before CnnServer, CnnPass
 * and the rest are read. Value names come from the CnnSettings and ConfigSettings member names
 * through Enum.GetName, so those enums fix the stored layout.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Windows.Forms;

namespace JuxtapposeFREE
{
    class JuxWinReg : IDisposable
    {
        /// <summary>
        /// The relative paths are for OpenSubKey on Registry.CurrentUser. The FULL and Master forms
        /// include the hive name because Registry.SetValue and Registry.GetValue need it.
        /// RegCryptography is opened under HKEY_LOCAL_MACHINE instead.
        /// </summary>
        const string RegRoot = "Software\\JuxtapposeFREE";
        const string RegRootFULL = "HKEY_CURRENT_USER\\Software\\JuxtapposeFREE\\";
        const string RegConnection = @"Software\JuxtapposeFREE\Connection\";
        const string RegDSN = @"Software\JuxtapposeFREE\DSN";
        const string RegFavorite = @"Software\JuxtapposeFREE\Favorite\";
        const string RegMasterFavorite = @"HKEY_CURRENT_USER\Software\JuxtapposeFREE\Favorite\";
        const string RegCryptography = @"SOFTWARE\Microsoft\Cryptography\";
        const string RegSettings = @"Software\JuxtapposeFREE\Settings";
        const string RegMasterSettings = @"HKEY_CURRENT_USER\Software\JuxtapposeFREE\Settings\";

        /// <summary>
        /// These backing fields hold the connection last loaded by getConnection.
        /// </summary>
        string _CnnName;
        string _CnnServer;
        string _InitialCatalog;
        string _CnnEngine;
        string _CnnUsr;
        string _CnnPass;
        bool _CnnTrusted;
        string _CnnPort;
        string _JXTSNReg;
        string _DriverType;
        string _CnnRole;

        /// <summary>
        /// Each member name is written verbatim as a registry value name; for example,
        /// CnnSettings.initialCatalog is stored as "initialCatalog". Renaming a member means values
        /// already saved under the old name are no longer read.
        /// </summary>
        public enum CnnSettings
        {
            server,
            initialCatalog,
            engine,
            usr,
            pass,
            trusted,
            port,
            DriverType,
            Role
        }

        /// <summary>
        /// Member names double as value names under Settings, in the same way as CnnSettings.
        /// </summary>
        public enum ConfigSettings
        {
            CopyWithHeader,
            GQueryString,
            CaseSensitive,
            AutoCastNum
        }

        /// <summary>
        /// _CnnEngine starts at "-1", the same value getConnection resets it to before loading.
        /// </summary>
        public JuxWinReg()
        {
            this._CnnEngine = "-1";
        }

        /// <summary>
        /// This and WinRegFavorite expose the relative paths with their trailing separator, so a
        /// connection or favorite name can be appended directly.
        /// </summary>
        public string WinRegConnection
        {
            get
            {
                return RegConnection;
            }
        }

        public string WinRegFavorite
        {
            get
            {
                return RegFavorite;
            }
        }

        /// <summary>
        /// The setters are private, so the connection properties change only through getConnection.
        /// </summary>
        public string CnnName
        {
            get
            {
                return this._CnnName;
            }
            private set
            {
                this._CnnName = value;
            }
        }

        public string CnnServer
        {
            get
            {
                return this._CnnServer;
            }
            private set
            {
                this._CnnServer = value;
            }
        }

        public string InitialCatalog
        {
            get
            {
                return this._InitialCatalog;
            }
            private set
            {
                this._InitialCatalog = value;
            }
        }

        public string CnnEngine
        {
            get
            {
                return this._CnnEngine;
            }
            private set
            {
                this._CnnEngine = value;
            }
        }

        public string CnnUsr
        {
            get
            {
                return this._CnnUsr;
            }
            private set
            {
                this._CnnUsr = value;
            }
        }

        public string CnnPass
        {
            get
            {
                return this._CnnPass;
            }
            private set
            {
                this._CnnPass = value;
            }
        }

        public bool CnnTrusted
        {
            get
            {
                return this._CnnTrusted;
            }
            private set
            {
                this._CnnTrusted = value;
            }
        }

        public string CnnPort
        {
            get
            {
                return this._CnnPort;
            }
            private set
            {
                this._CnnPort = value;
            }
        }

        public string JxtSNReg
        {
            get
            {
                return _JXTSNReg;
            }
            private set
            {
                _JXTSNReg = value;
            }
        }
        
        public string DriverType
        {
            get
            {
                return _DriverType;
            }
            private set
            {
                _DriverType = value;
            }
        }

        public string CnnRole
        {
            get
            {
                return _CnnRole;
            }
            private set
            {
                _CnnRole = value;
            }
        }

        /// <summary>
        /// Empty, because the instance keeps no registry key open between calls.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        public void SaveCnnSetting(string cnnName, CnnSettings settingName, string settingValue)
        {
            // The value is stored as given. For cnnName "Prod" and settingName port, it writes
            // value "port" under HKEY_CURRENT_USER\Software\JuxtapposeFREE\Connection\Prod.
            // getConnection later decrypts "pass", so that setting must be saved in the form
            // JxtEncryption.DecryptString reads.
            Registry.SetValue(RegRootFULL + "Connection\\" + cnnName, Enum.GetName(typeof(CnnSettings), settingName), settingValue);
        }

        public string GetJuxtapposeFREESN()
        {
            // Reads value "host" from the root key, or "" when that value is absent.
            return Registry.CurrentUser.OpenSubKey(RegRoot).GetValue("host", "").ToString();
        }
        /// <summary>
        /// Stores SN as value "host" and SecureKey as "guid" on the root key; these are the values
        /// read back by GetJuxtapposeFREESN and GetRegisteredGUID.
        /// </summary>
        public void SetJuxtapposeFREESN(string SecureKey, string SN)
        {
            Registry.SetValue(RegRootFULL, "host", SN);
            Registry.SetValue(RegRootFULL, "guid", SecureKey);
        }

        public string GetRegisteredGUID()
        {
            return Registry.CurrentUser.OpenSubKey(RegRoot).GetValue("guid", "").ToString();
        }

        public List<string> ConnectionList()
        {
            List<string> ret = new List<string>();
            RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegConnection);
            try {hKey.Flush();}
            catch { }
            // A missing Connection key yields an empty list; otherwise each subkey name is one
            // saved connection.
            if (hKey == null) { return ret; }
            foreach (string val in hKey.GetSubKeyNames())
            {
                ret.Add(val);
            }
            return ret;
        }

        public List<string> DSNList()
        {
            List<string> ret = new List<string>();
            // Lists the current user's ODBC data source names, which are the value names of this
            // key. Any failure, including an absent key, returns what was gathered so far,
            // normally an empty list.
            try
            {
                string hKeyPath = @"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources";
                RegistryKey hKey = Registry.CurrentUser.OpenSubKey(hKeyPath);
                foreach (string val in hKey.GetValueNames())
                {
                    ret.Add(val);
                }
            }
            catch { }
            return ret;
        }

        public List<string> DSNList_InUse()
        {
            List<string> ret = new List<string>();
            // Opens the program's own DSN key, whose value names are the entries recorded by
            // DSN_ADD. If the key is absent, the result is an empty list.
            RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegDSN, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (hKey == null)
            {
                return ret;
            }
            foreach (string val in hKey.GetValueNames())
            {
                ret.Add(val);
            }
            return ret;
        }

        public void DSN_ADD(string DSN_name)
        {
            // The value name and the data are both the DSN name, so lists are read from value
            // names and adding the same name twice just overwrites it.
            Registry.SetValue(RegRootFULL + @"DSN", DSN_name, DSN_name);
        }

        public void DSN_Remove(string DSN_name)
        {
            RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegDSN,true);
            hKey.DeleteValue(DSN_name);
        }

        public void deleteConnection(string ConnectionName)
        {
            RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegConnection, true);
            hKey.DeleteSubKey(ConnectionName);
        }

        public void getConnection(string connectionName)
        {
            RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegConnection + connectionName);
            // Resets the loaded fields first, so a missing connection key leaves empty strings,
            // engine "-1" and trusted false rather than the previous connection's values.
            this.CnnName = "";
            this.CnnServer = "";
            this.CnnEngine = "-1";
            this.CnnUsr = "";
            this.CnnPass = "";
            this.InitialCatalog = "";
            this.CnnTrusted = false;
            this.CnnPort = "";
            if (hKey == null) { return; }
            this.CnnName = connectionName;
            this.CnnServer = hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.server), "").ToString();
            this.CnnEngine = hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.engine)).ToString();
            this.InitialCatalog = hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.initialCatalog), "").ToString();
            this.CnnUsr = hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.usr), "").ToString();
            this.CnnPass = hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.pass), "").ToString();
            // trusted is kept as a bool string; bool.Parse ignores case, and an absent value
            // parses the default "false".
            this.CnnTrusted = bool.Parse(hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.trusted), "false").ToString());
            this.CnnPort = hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.port), "").ToString();
            this.DriverType = hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.DriverType), "").ToString();
            this.CnnRole = hKey.GetValue(Enum.GetName(typeof(CnnSettings), CnnSettings.Role), "").ToString();
            // The stored password is decrypted only when non-empty, so an absent or empty value
            // stays "".
            if (CnnPass.Length > 0)
            {
                JxtEncryption JxtEncrypt = new JxtEncryption();
                CnnPass = JxtEncrypt.DecryptString(CnnPass, "");
            }
        }

        public List<string> FavoriteList()
        {
            List<string> ret = new List<string>();
            RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegFavorite);
            if (hKey == null)
            {
                return ret;
            }
            foreach (string val in hKey.GetSubKeyNames())
            {
                ret.Add(val);
            }
            return ret;
        }

        public void getFavorite(string FavoriteName,
                                ref string out_CnnA,
                                ref string out_QueryA,
                                ref string out_CnnB,
                                ref string out_QueryB,
                                ref string out_Keys,
                                ref string out_Ignore,
                                ref bool out_Default,
                                ref string out_SheetA,
                                ref string out_SheetB,
                                ref bool out_DSN_A,
                                ref bool out_DSN_B)
        { 
            // The default favorite is one shared value, "DefauiltFavorite", on the Favorite key
            // rather than a flag inside each favorite; out_Default is set by comparing that name.
            string def = Registry.GetValue(RegMasterFavorite, "DefauiltFavorite", "").ToString();
            RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegFavorite + FavoriteName);
            out_CnnA = hKey.GetValue("CnnA", "").ToString();
            out_CnnB = hKey.GetValue("CnnB", "").ToString();
            out_QueryA = hKey.GetValue("QueryA", "").ToString();
            out_QueryB = hKey.GetValue("QueryB", "").ToString();
            out_Keys = hKey.GetValue("KeyLst", "").ToString();
            out_Ignore = hKey.GetValue("IgnoreLst", "").ToString();
            out_SheetA = hKey.GetValue("SheetName_A", "").ToString();
            out_SheetB = hKey.GetValue("SheetName_B", "").ToString();
            // Flags are stored as "Y" or "N"; any other or missing value reads as false.
            out_DSN_A = (hKey.GetValue("isDSN_A", "").ToString() == "Y");
            out_DSN_B = (hKey.GetValue("isDSN_B", "").ToString() == "Y");
            out_Default = (def == FavoriteName);
        }

        public string getDefaultFavorite()
        {
            // Registry.GetValue returns null when the Favorite key itself does not exist, hence
            // the fallback to "".
            return (Registry.GetValue(RegMasterFavorite, "DefauiltFavorite", "") ?? "").ToString();
        }

        public void SaveFavorite(string FavoriteName, string CnnA, string QueryA, string CnnB, string QueryB, string Keys, string Ignore, bool isDefault, string SheetName_A, string SheetName_B, bool isDSN_A, bool isDSN_B)
        {
            string MasterKey = RegMasterFavorite + FavoriteName;
            // Registry.SetValue rejects a null value, so missing sheet names are stored as empty
            // strings.
            if (SheetName_A == null) { SheetName_A = ""; }
            if (SheetName_B == null) { SheetName_B = ""; }
            Registry.SetValue(MasterKey, "CnnA", CnnA);
            Registry.SetValue(MasterKey, "QueryA", QueryA);
            Registry.SetValue(MasterKey, "CnnB", CnnB);
            Registry.SetValue(MasterKey, "QueryB", QueryB);
            Registry.SetValue(MasterKey, "KeyLst", Keys);
            Registry.SetValue(MasterKey, "IgnoreLst", Ignore);
            Registry.SetValue(MasterKey, "SheetName_A", SheetName_A);
            Registry.SetValue(MasterKey, "SheetName_B", SheetName_B);
            Registry.SetValue(MasterKey, "isDSN_A", (isDSN_A ? "Y" : "N"));
            Registry.SetValue(MasterKey, "isDSN_B", (isDSN_B ? "Y" : "N"));
            // Saving "Daily" with isDefault true makes it the default. Saving it later with
            // isDefault false clears the default only if that default is still "Daily", so another
            // favorite's default is left untouched.
            if (isDefault)
            {
                Registry.SetValue(RegMasterFavorite, "DefauiltFavorite", FavoriteName);
            }
            else if (Registry.GetValue(RegMasterFavorite, "DefauiltFavorite", "").ToString() == FavoriteName)
            {
                Registry.SetValue(RegMasterFavorite, "DefauiltFavorite", "");
            }
        }

        public void deleteFavorite(string FavoriteName)
        {
            RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegFavorite, true);
            hKey.DeleteSubKey(FavoriteName);
            // Clears the shared default when it named the removed favorite, so the default does
            // not point at a favorite that is gone.
            if (Registry.GetValue(RegMasterFavorite, "DefauiltFavorite", "").ToString() == FavoriteName)
            {
                Registry.SetValue(RegMasterFavorite, "DefauiltFavorite", "");
            }
        }

        public string GetNativeGUID()
        {
            // Reads Windows' MachineGuid from HKEY_LOCAL_MACHINE and removes the hyphens; for
            // example, "ab-cd" becomes "abcd".
            return Registry.LocalMachine.OpenSubKey(RegCryptography).GetValue("MachineGuid","").ToString().Replace("-", "");
        }

        public string GetConfigSetting(ConfigSettings SettingName)
        {
            try
            {
                // The using disposes the key. When Settings is absent, hKey is null, and the
                // exception from GetValue is caught below, which yields "".
                using (RegistryKey hKey = Registry.CurrentUser.OpenSubKey(RegSettings))
                {
                    return hKey.GetValue(Enum.GetName(typeof(ConfigSettings), SettingName),"").ToString();
                }
            }
            catch
            {
                return "";
            }
        }

        public void SaveConfigSetting(ConfigSettings SettingName, string SettingValue)
        {
            // Creates the Settings key if needed and stores the value as a string, which
            // GetConfigSetting returns unchanged.
            Registry.SetValue(RegMasterSettings, Enum.GetName(typeof(ConfigSettings), SettingName), SettingValue);
        }

        }
}
