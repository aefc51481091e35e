/*
 * Key-value store backed by a Java KeyStore, with each value held as raw bytes inside a secret-key
 * entry. The whole store is written to one isolated-storage file after every Store or Delete. It
 * is loaded once in the constructor, so each instance works on its own in-memory copy. Strings are
 * XML-serialized before storing, and typed reads convert that string with Convert.ChangeType. The
 * Async methods do the work synchronously, so their exceptions are thrown directly rather than
 * carried in the task.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Views.TextClassifiers;
using Java.Interop;
using Java.Lang;
using Java.Security;
using Java.Security.Cert;
using Javax.Crypto;
using Pridavex.Core.Helpers;
using Pridavex.Core.Services.Interfaces;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace Pridavex.Droid.Services
{
    public class StorageService : IStorageService, ISecureStorage
    {
        /// <summary>
        /// Wraps arbitrary bytes as an ISecretKey with algorithm and format "RAW", so the KeyStore
        /// can hold them in a SecretKeyEntry. GetEncoded returns the array it was given.
        /// </summary>
        private class SecureData : Java.Lang.Object, ISecretKey
        {
            private const string Raw = "RAW";

            private readonly byte[] data;

            public SecureData(byte[] dataBytes)
            {
                data = dataBytes;
            }

            public string Algorithm => Raw;

            public string Format => Raw;

            public byte[] GetEncoded()
            {
                return data;
            }
        }

        /// <summary>
        /// Name of the isolated-storage file that holds the serialized KeyStore.
        /// </summary>
        private const string StorageFile = "Pridavex.Passly.Storage";
        /// <summary>
        /// Used to load and save the file and to protect each entry, so a different value could not
        /// open an existing file.
        /// </summary>
        private static readonly char[] Password = "KEYSTORE_PASSWORD_PLACEHOLDER".ToCharArray();
        /// <summary>
        /// Static, so writes to the file from all instances are serialized.
        /// </summary>
        private static readonly object SaveLock = new object();
        private readonly KeyStore keyStore;
        private readonly KeyStore.PasswordProtection protection;

        /// <summary>
        /// Returns a new store object on each access.
        /// </summary>
        private static IsolatedStorageFile IsolatedStorage => IsolatedStorageFile.GetUserStoreForApplication();

        public StorageService()
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyStore.GetInstance(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            keyStore = KeyStore.GetInstance(KeyStore.DefaultType);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyStore.GetInstance(string)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyStore.PasswordProtection.PasswordProtection(char[])' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            protection = new KeyStore.PasswordProtection(Password);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyStore.PasswordProtection.PasswordProtection(char[])' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            if (IsolatedStorage.FileExists(StorageFile))
            {
                using (var stream = new IsolatedStorageFileStream(StorageFile, FileMode.Open, FileAccess.Read, IsolatedStorage))
                {
                    keyStore.Load(stream, protection.GetPassword());
                }
            }
            else
            {
                // Loading from null creates an empty store, used when no file has been saved yet.
                keyStore.Load(null, protection.GetPassword());
            }
        }

        public Task<bool> ContainsAsync(string key)
        {
            return Task.FromResult(Contains(key));
        }

        public Task StoreAsync(string key, byte[] bytes)
        {
            Store(key, bytes);
            return Task.FromResult(0);
        }

        public Task<string> RetrieveStringAsync(string key)
        {
            return Task.FromResult(RetrieveString(key));
        }

        public Task<byte[]> RetrieveAsync(string key)
        {
            return Task.FromResult(Retrieve(key));
        }

        public Task<T> RetrieveAsync<T>(string key)
        {
            return Task.FromResult(Retrieve<T>(key));
        }

        public Task StoreAsync(string key, string value)
        {
            Store(key, value);
            return Task.FromResult(0);
        }

        public Task DeleteAsync(string key)
        {
            Delete(key);
            return Task.FromResult(0);
        }

        public void Store(string key, byte[] dataBytes)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyStore.SetEntry(string, KeyStore.IEntry, KeyStore.IProtectionParameter?)' is unsupported on: 'ios', 'tvos'
            // Replaces any existing entry under the same key, then writes the whole store to the
            // file.
            keyStore.SetEntry(key, new KeyStore.SecretKeyEntry(new SecureData(dataBytes)), protection);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyStore.SetEntry(string, KeyStore.IEntry, KeyStore.IProtectionParameter?)' is unsupported on: 'ios', 'tvos'
            Save();
        }

        public void Store(string key, string value)
        {
            // Strings are stored as XML-serialized bytes, and RetrieveString expects that format
            // back.
            var bv = ObjectSerializerHelper.XmlSerializeToByte(value);
            this.Store(key, bv);
        }

        public byte[] Retrieve(string key)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyStore.GetEntry(string, KeyStore.IProtectionParameter?)' is unsupported on: 'ios', 'tvos'
            // Null here means the key is absent or holds a different entry type; both cases throw
            // below.
            var entry = keyStore.GetEntry(key, protection) as KeyStore.SecretKeyEntry;
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyStore.GetEntry(string, KeyStore.IProtectionParameter?)' is unsupported on: 'ios', 'tvos'
            if (entry == null)
            {
                throw new Exception("No entry found for key " + key + ".");
            }
            return entry.SecretKey.GetEncoded();
        }

        public void Delete(string key)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyStore.DeleteEntry(string)' is unsupported on: 'ios', 'tvos'
            // The in-memory removal is followed by Save, so the file also loses the entry.
            keyStore.DeleteEntry(key);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyStore.DeleteEntry(string)' is unsupported on: 'ios', 'tvos'
            Save();
        }

        public string RetrieveString(string key)
        {
            var data = this.Retrieve(key);

            // Only bytes written through Store(string, string) are valid XML input here.
            return ObjectSerializerHelper.XmlDeserializeFromBytes<string>(data);
        }

        public T Retrieve<T>(string key)
        {
            var data = this.RetrieveString(key);

            // Example: a value stored as "42" read with T as int gives 42. A non-numeric string
            // throws a FormatException.
            return (T)Convert.ChangeType(data, typeof(T));
        }

        public bool Contains(string key)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyStore.ContainsAlias(string)' is unsupported on: 'ios', 'tvos'
            return keyStore.ContainsAlias(key);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyStore.ContainsAlias(string)' is unsupported on: 'ios', 'tvos'
        }

        /// <summary>
        /// Serializes the entire store under the password, holding the static lock so that
        /// concurrent saves cannot interleave writes to the same file.
        /// </summary>
        private void Save()
        {
            lock (StorageService.SaveLock)
            {
                // Create truncates, so a shorter store leaves no old trailing bytes in the file.
                using (var isolatedStorageSteam = new IsolatedStorageFileStream(StorageFile, FileMode.Create, FileAccess.Write, IsolatedStorage))
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyStore.Store(Stream, char[])' is unsupported on: 'ios', 'tvos'
                    keyStore.Store(isolatedStorageSteam, protection.GetPassword());
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyStore.Store(Stream, char[])' is unsupported on: 'ios', 'tvos'
            }
        }
    }
}
