// Stand-in for LogicNP CryptoLicensing: not that product; only the members this code base calls.
// It validates no licence code: nothing is stored or loaded, and the status is always "not validated".
using System;
using System.Collections;
using System.Collections.Generic;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStorageMode { ToRegistry }

    [Flags]
    public enum LicenseStatus { NotValidated = 1 }

    public class CryptoLicense
    {
        private readonly Dictionary<string, string> customInfo = new Dictionary<string, string>();

        public LicenseStorageMode StorageMode { get; set; }
        public string RegistryStoragePath { get; set; }
        public string ValidationKey { get; set; }
        public string LicenseCode { get; set; }

        /// <summary>Never a valid licence.</summary>
        public LicenseStatus Status => LicenseStatus.NotValidated;

        /// <summary>No licence is ever valid, so it is expired already.</summary>
        public DateTime DateExpires => DateTime.MinValue;

        /// <summary>No licence can be loaded.</summary>
        public bool Load() => false;

        /// <summary>An unvalidated licence is not stored.</summary>
        public void Save() { }

        public void Remove() => customInfo.Clear();

        /// <summary>An unvalidated licence code carries no user data.</summary>
        public Hashtable ParseUserData(string separator) => new Hashtable();

        public void SetCustomInfo(string key, string value) => customInfo[key] = value;

        public bool TryGetCustomInfo(string key, out string value) => customInfo.TryGetValue(key, out value);
    }
}
