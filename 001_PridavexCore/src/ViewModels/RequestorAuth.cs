using System;
using Pridavex.Core.ApiModels;

namespace Pridavex.Core.ViewModels
{
    /// <summary>
    /// RequestorAuth
    /// </summary>
    [Serializable]
    public class RequestorAuth
    {
        /// <summary>
        /// Gets or sets the authentication.
        /// </summary>
        /// <value>The authentication.</value>
        public Auth Auth { get; set; }

        /// <summary>
        /// Gets or sets the requestor information model.
        /// </summary>
        /// <value>The requestor information model.</value>
        public RequestorInfoModel RequestorInfoModel { get; set; }

    }
}
