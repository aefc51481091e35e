namespace Pridavex.Core.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Entity;
    using Infrastructure;

    /// <summary>
    /// Handles a pending login approval: expiry parsing, remaining time and sending the answer.
    /// </summary>
    public interface ILoginAccountModel
    {
        /// <summary>
        /// Gets the expiry date/time.
        /// </summary>
        /// <param name="pushExpiry">The push expiry.</param>
        DateTime GetExpiryDateTimeUtc(string pushExpiry);


        /// <summary>
        /// Sends the response.
        /// </summary>
        /// <param name="allowed">Whether the request is allowed.</param>
        /// <param name="reason">The reason.</param>
        Task<ResponseWrapper<string, string>> SendResponseAsync(string allowed, string reason, string authId, 
            string homeRealm, string? accountHash = null);

        /// <summary>
        /// Gets the remain time.
        /// </summary>
        /// <param name="expiryTime">The login.</param>
        TimeSpan GetRemainTime(DateTime expiryTime);

        /// <summary>
        /// Gets the remain time.
        /// </summary>
        /// <param name="expiryTimestampUtc">The expiry timestamp UTC.</param>
        TimeSpan GetRemainTime(string? expiryTimestampUtc);
    }
}
