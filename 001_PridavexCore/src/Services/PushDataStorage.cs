using Pridavex.Core.Diagnostics;
using Pridavex.Core.Helpers;
using Pridavex.Core.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace Pridavex.Core.Services
{
    /// <summary>
    /// Push data storage.
    /// </summary>
    public class PushDataStorage
    {
	    /// <summary>
	    /// The storage field is static, so the newest constructed instance replaces the backend for
	    /// all instances.
	    /// </summary>
	    private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<PushDataStorage>();

	    private static IStorageService storage;

        /// <summary>
        /// The gcm identifier key.
        /// </summary>
        const string GcmIdKey = "GcmId";

        /// <summary>
        /// Initializes a new instance of the <see cref="PushDataStorage"/> class.
        /// </summary>
        /// <param name="storage">Storage.</param>
        public PushDataStorage(IStorageService storage)
        {
            PushDataStorage.storage = storage;
        }

        /// <summary>
        /// Gets or sets the dirty token identifier.
        /// </summary>
        /// <value>The dirty token identifier.</value>
        public string DirtyTokenId
        {
            get => GetByKey<string>("DirtyTokenId");
            set => SetByKey("DirtyTokenId", value);
        }

        /// <summary>
        /// Gets or sets the push tag string.
        /// </summary>
        /// <value>The push tag string.</value>
        public string PushTagString
        {
            get => GetByKey<string>("PushTagString");
            set => SetByKey("PushTagString", value);
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString
        {
            get => GetByKey<string>("ConnectionString");
            set => SetByKey("ConnectionString", value);
        }

        /// <summary>
        /// Gets or sets the hub path.
        /// </summary>
        /// <value>The hub path.</value>
        public string HubPath
        {
            get => GetByKey<string>("HubPath");
            set => SetByKey("HubPath", value);
        }

        /// <summary>
        /// Gets or sets the account hash string.
        /// </summary>
        /// <value>The account hash string.</value>
        public string AccountHashString
        {
            get => GetByKey<string>("accountHashString");
            set => SetByKey("accountHashString", value);
        }

        /// <summary>
        /// Gets or sets the gcm identifier.
        /// </summary>
        /// <value>The gcm identifier.</value>
        public string GcmId
        {
            get => GetByKey<string>(GcmIdKey);
            set => SetByKey(GcmIdKey, value);
        }

        /// <summary>
        /// Gets or sets the registration identifier.
        /// </summary>
        /// <value>The registration identifier.</value>
        public string RegistrationId
        {
            get => GetByKey<string>("RegistrationId");
            set => SetByKey("RegistrationId", value);
        }

        /// <summary>
        /// Gets or sets the home realm.
        /// </summary>
        /// <value>The home realm.</value>
        public string HomeRealm
        {
            get => GetByKey<string>("HomeRealm");
            set => SetByKey("HomeRealm", value);
        }

        /// <summary>
        /// Gets or sets the sz token.
        /// </summary>
        /// <value>The sz token.</value>
        public string SzToken
        {
            get => GetByKey<string>("szToken");
            set => SetByKey("szToken", value);
        }

        /// <summary>
        /// Sets the service key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="val">Value.</param>
        public void SetServiceKey(string key, string val)
        {
            SetByKey(key, val);
        }

        /// <summary>
        /// Gets the service key.
        /// </summary>
        /// <returns>The service key.</returns>
        /// <param name="key">Key.</param>
        public string GetServiceKey(string key)
        {
            // A null key reads the empty-string key instead of throwing.
            return GetByKey<string>(key ?? "");
        }

        /// <summary>
        /// Sets the private key.
        /// </summary>
        /// <param name="hubPath">Hub path.</param>
        /// <param name="val">Value.</param>
        public void SetPrivateKey(string hubPath, string val)
        {
            // Private and public keys are stored under a prefix plus the hub path, e.g.
            // "PrivateKey" + "hubA" gives "PrivateKeyhubA".
            SetByKey("PrivateKey" + hubPath, val);
        }

        /// <summary>
        /// Gets the private key.
        /// </summary>
        /// <returns>The private key.</returns>
        /// <param name="key">Key.</param>
        public string GetPrivateKey(string key)
        {
            return GetByKey<string>("PrivateKey" + key);
        }

        /// <summary>
        /// Sets the public key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="val">Value.</param>
        public void SetPublicKey(string key, string val)
        {
            SetByKey("PublicKey" + key, val);
        }

        /// <summary>
        /// Gets the public key.
        /// </summary>
        /// <returns>The public key.</returns>
        /// <param name="key">Key.</param>
        public string GetPublicKey(string key)
        {
            return GetByKey<string>("PublicKey" + key);
        }

        /// <summary>
        /// Gets the by key.
        /// </summary>
        /// <returns>The by key.</returns>
        /// <param name="key">Key.</param>
        static T GetByKey<T>(string key)
        {           
	        T res;
            try
            {
	            if (!storage.Contains(key))
	            {
		            res = default;
	            }
	            else
	            {
	                    try
	                    {
		                    res = storage.Retrieve<T>(key);
	                    }
	                    catch
	                    {
		                    // Falls back to raw bytes decoded with the XML deserializer, matching
		                    // how SetByKey writes values.
		                    var xdata = storage.Retrieve(key);
		                    // The cast throws when the stored type differs from T, and the outer
		                    // catch then returns default.
		                    res = (T) ObjectSerializerHelper.XmlDeserializeFromBytes<object>(xdata);
	                    }
	            }
            }
            catch (Exception ex)
            {
	            Log.LogError(ex, ex.Message);
                res = default;
            }
            return res;
        }

        /// <summary>
        /// Values are stored as XML-serialized bytes; null stores an empty byte array rather than
        /// removing the key, so Contains stays true afterwards.
        /// </summary>
        private void SetByKey(string key, object val)
        {
            if (val != null)
            {
                var data = ObjectSerializerHelper.XmlSerializeToByte(val);
                storage.Store(key, data);
            }
            else
            {
                Log.LogError("Unable to store key. {Key} can't be null.", nameof(val));
                storage.Store(key, new byte[0]);
            }
        }
    }
}
