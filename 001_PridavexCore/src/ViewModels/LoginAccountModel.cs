/*
 * Works out login request expiry and remaining time from a Unix timestamp string, and forwards the
 * user's answer to the push service. The timestamp is parsed as milliseconds from
 * DateTimeEx.UnixEpoch, and three minutes are added.
 */
using Pridavex.Core.Infrastructure;
using Pridavex.Core.Infrastructure.Extensions;
using Pridavex.Core.Services.Interfaces;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Pridavex.Core.ViewModels
{
    public class LoginAccountModel : ILoginAccountModel
    {
        #region Fields

        private readonly IPushService pushService;

        #endregion

        #region Constructor

        public LoginAccountModel(IPushService _pushService)
        {
            pushService = _pushService;
        }

        #endregion

        #region Methods

        public DateTime GetExpiryDateTimeUtc(string expiryDateTimeUnixStr)
        {
            // Throws on null, non-numeric text or values outside the long range; the invariant
            // culture keeps parsing the same on every device.
            long expiryDateTimeTick = long.Parse(expiryDateTimeUnixStr, CultureInfo.InvariantCulture);
            DateTime expiryDateTimeUtc = DateTimeEx.UnixEpoch.AddMilliseconds(expiryDateTimeTick);
            // Example: "60000" is one minute after DateTimeEx.UnixEpoch, so the result is four
            // minutes after it.
            DateTime expiryDateTimeMfaUtc = expiryDateTimeUtc.AddMinutes(3);
            
            return expiryDateTimeMfaUtc;
        }


        public TimeSpan GetRemainTime(DateTime utcDateTime)
        {
            // Turns negative once the given moment has passed.
            var thresholdTimeSpan = utcDateTime - DateTime.UtcNow;

            return thresholdTimeSpan;
        }


        public TimeSpan GetRemainTime(string expiryDateTimeUnixStr)
        {
            var expiryDateTimeUtc = GetExpiryDateTimeUtc(expiryDateTimeUnixStr);
            var thresholdTimeSpan = GetRemainTime(expiryDateTimeUtc);

            return thresholdTimeSpan;
        }


        public async Task<ResponseWrapper<string, string>> SendResponseAsync(string allowed, string reason,
            string authId, string homeRealm, string accountHash = null)
        {
            // The push service's wrapped result is returned as it is; accountHash may be null.
            return await pushService.SendConfirmationResponseAsync(allowed, reason, authId, homeRealm, accountHash);
        }

        #endregion
    }
}
