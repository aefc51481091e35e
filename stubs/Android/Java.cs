// Stand-in for Java.Lang, Java.IO, Java.Interop, Java.Security (a key store persisted to the given stream) and Javax.Crypto.
using System.Text;

namespace Java.Lang
{
    /// <summary>
    /// Base of every platform object; a plain .NET object here.
    /// </summary>
    public class Object : IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value) => this.value = value ?? "";

        public override string ToString() => value;
    }
}

namespace Java.IO
{
    /// <summary>
    /// A path on the phone's storage.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

        public string AbsolutePath { get; }

        /// <summary>
        /// Returns true when the folder already exists, unlike Java, whose mkdirs gives true only
        /// when it created it.
        /// </summary>
        public bool Mkdirs() => Directory.CreateDirectory(AbsolutePath).Exists;
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
    }
}

namespace Java.Security.Cert
{
    public abstract class Certificate : Java.Lang.Object { }
}

namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }
        string Format { get; }
        byte[] GetEncoded();
    }

    /// <summary>
    /// Key entries by alias. Store writes a length-prefixed image, so Load reads it back even from a file
    /// with stale bytes after it.
    /// </summary>
    public class KeyStore : Java.Lang.Object
    {
        private const int Magic = 0x504B5331;
        private readonly Dictionary<string, IEntry> entries = new();

        private KeyStore(string type) => Type = type;

        public interface IEntry { }

        public interface IProtectionParameter { }

        public class PasswordProtection : Java.Lang.Object, IProtectionParameter
        {
            private readonly char[] password;

            public PasswordProtection(char[] password) => this.password = password;

            public char[] GetPassword() => password;
        }

        public sealed class SecretKeyEntry : Java.Lang.Object, IEntry
        {
            public SecretKeyEntry(Javax.Crypto.ISecretKey secretKey) => SecretKey = secretKey;

            public Javax.Crypto.ISecretKey SecretKey { get; }
        }

        private sealed class StoredKey : Java.Lang.Object, Javax.Crypto.ISecretKey
        {
            private readonly byte[] data;

            public StoredKey(string algorithm, string format, byte[] data)
            {
                Algorithm = algorithm;
                Format = format;
                this.data = data;
            }

            public string Algorithm { get; }
            public string Format { get; }
            public byte[] GetEncoded() => data;
        }

        public static string DefaultType => "BKS";

        public string Type { get; }

        /// <summary>
        /// Any type name is accepted here, while Android throws KeyStoreException for a type it
        /// does not support.
        /// </summary>
        public static KeyStore GetInstance(string type) => new KeyStore(type);

        /// <summary>
        /// A null stream gives an empty store.
        /// </summary>
        public void Load(Stream stream, char[] password)
        {
            // The password is never checked, in Load or in Store, so a wrong one does not fail
            // here as it does on Android.
            lock (entries)
            {
                entries.Clear();
                if (stream == null)
                    return;
                using var header = new BinaryReader(stream, Encoding.UTF8, true);
                if (header.ReadInt32() != Magic)
                    throw new IOException("Not a key store image");
                var payload = header.ReadBytes(header.ReadInt32());
                using var reader = new BinaryReader(new MemoryStream(payload), Encoding.UTF8);
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var alias = reader.ReadString();
                    var key = new StoredKey(reader.ReadString(), reader.ReadString(), reader.ReadBytes(reader.ReadInt32()));
                    entries[alias] = new SecretKeyEntry(key);
                }
            }
        }

        public void Store(Stream stream, char[] password)
        {
            var payload = new MemoryStream();
            using (var writer = new BinaryWriter(payload, Encoding.UTF8, true))
            {
                lock (entries)
                {
                    // Entries of other kinds are dropped on Store, while Android's key stores also
                    // keep private key and certificate entries.
                    var keys = entries.Where(e => e.Value is SecretKeyEntry).ToList();
                    writer.Write(keys.Count);
                    foreach (var (alias, entry) in keys)
                    {
                        var key = ((SecretKeyEntry)entry).SecretKey;
                        var data = key.GetEncoded() ?? Array.Empty<byte>();
                        writer.Write(alias);
                        writer.Write(key.Algorithm ?? "");
                        writer.Write(key.Format ?? "");
                        writer.Write(data.Length);
                        writer.Write(data);
                    }
                }
            }
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(Magic);
                writer.Write((int)payload.Length);
                writer.Write(payload.ToArray());
            }
            stream.Flush();
        }

        public void SetEntry(string alias, IEntry entry, IProtectionParameter protParam)
        {
            lock (entries)
                entries[alias] = entry;
        }

        public IEntry GetEntry(string alias, IProtectionParameter protParam)
        {
            lock (entries)
                return entries.TryGetValue(alias, out var entry) ? entry : null;
        }

        public void DeleteEntry(string alias)
        {
            lock (entries)
                entries.Remove(alias);
        }

        public bool ContainsAlias(string alias)
        {
            lock (entries)
                return entries.ContainsKey(alias);
        }
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey : Java.Security.IKey { }
}
