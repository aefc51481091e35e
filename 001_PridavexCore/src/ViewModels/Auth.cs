/*
 * Carries an authentication id and home realm, named "authId" and "homeRealm" in JSON.
 */
using Newtonsoft.Json;

namespace Pridavex.Core.ViewModels
{
    public class Auth
    {
        #region Json Properties

        [JsonProperty(PropertyName = "authId")]
        public string AuthId { get; set; }

        [JsonProperty(PropertyName = "homeRealm")]
        public string HomeRealm { get; set; }

        #endregion


        public Auth()
        {
            
        }

        public Auth(string authId, string homeRealm)              
        {
            AuthId = authId;

            HomeRealm = homeRealm;
        }
    }
}
