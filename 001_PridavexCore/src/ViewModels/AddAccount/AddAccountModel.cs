/*
 * Adds an authenticator account from a user-entered name and secret. It checks connectivity, turns
 * the input into an otpauth TOTP URI, hands that URI to the token service to create the token,
 * then registers the device for push notifications when the new token asks for it.
 * SaveAccountAsync is the entry point and picks the path by account type. Soft-token accounts
 * first exchange the serial and PIN for a secret through the validation service and decode it,
 * while every other type has its key checked as Base32 before the URI is built. Results travel as
 * ResponseWrapper values, and thrown exceptions are logged and reported as a generic error.
 */
using Pridavex.Core.ApiModels;
using Pridavex.Core.Enums;
using Pridavex.Core.Entity;
using Pridavex.Core.Infrastructure;
using Pridavex.Core.Resources;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.Common.Core.Services;
using Pridavex.Core.Services.PromptService.Configs;
using System;
using System.Threading.Tasks;
using Pridavex.Core.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Pridavex.Core.ViewModels.AddAccount
{
    public class AddAccountModel
    {
        private static readonly Microsoft.Extensions.Logging.ILogger Log = CoreLoggerFactory.Default.CreateLogger<AddAccountModel>();
        /// <summary>
        /// Scratch target for FromBase32, shared by all instances because it is static.
        /// SaveTokenAsync discards the decoded length and never reads these bytes back, so only the
        /// success or failure of the decode matters.
        /// </summary>
        private static readonly byte[] SecretBuffer = new byte[1024];
        /// <summary>
        /// Entry n equals 2^n - 1 and masks the low n bits. FromBase32 uses it to keep the 0 to 4
        /// leftover bits of a Base32 digit after emitting a byte; for example, index 2 gives 3,
        /// binary 11.
        /// </summary>
        private static readonly byte[] Base32Bitmask = { 0, 1, 3, 7, 15, 31 };
        private readonly ITokenService tokenService;
        private readonly ITokenValidationService tokenValidationService;
        private readonly IPushService pushService;

        public AddAccountModel(ITokenService tokenService,
            ITokenValidationService tokenValidationService,
            IPushService pushService)
        {
            this.tokenService = tokenService;
            this.tokenValidationService = tokenValidationService;
            this.pushService = pushService;
        }

        /// <summary>
        /// Chooses the form labels for the account type. Both AuthAnvil types insert the default
        /// service name into the header; the soft token asks for a serial number and activation PIN
        /// instead of an account name and key.
        /// </summary>
        public (string header, string username, string code) GetHintInfo(AccountType accountType)
        {
            var accountInfo = AccountTypeExt.GetDefaultAccountInfo(accountType);
            string header;
            string username;
            string code;
            switch (accountType)
            {
                case AccountType.AuthAnvilOnDemand:
                    header = string.Format(Lang.EnterSecretKeyAuthAnvil, accountInfo.ServiceName);
                    username = Lang.AccountPlaceholder;
                    code = Lang.Key;
                    break;
                case AccountType.AuthAnvilSoftToken:
                    header = string.Format(Lang.EnterSerialAndPin, accountInfo.ServiceName);
                    username = Lang.SerialNumber;
                    code = Lang.ActivationPin;
                    break;
                default:
                    header = Lang.EnterSecretKey;
                    username = Lang.AccountPlaceholder;
                    code = Lang.Key;
                    break;
            }

            return (header, username, code);
        }

        /// <summary>
        /// Returns an AlertConfig on both success and failure so the caller can show it directly.
        /// The digit count and issuer passed to the URI depend on the account type.
        /// </summary>
        public async Task<ResponseWrapper<AlertConfig, AlertConfig>> SaveAccountAsync(string userName, string secretKey, AccountType account)
        {
            try
            {
                Log.LogInformation("{userName} {account}", userName, account);

                var accInfo = AccountTypeExt.GetDefaultAccountInfo(account);
                var responseWrapper = new ResponseWrapper<AlertConfig, AlertConfig> { Success = true };
                var saveTokenResponse = new ResponseWrapper<bool, string> { Success = true };
                
                // Connectivity is checked before any token work, so offline users get the
                // reachability message and no token is created.
                var network = await ReachabilityService.CheckInternetConnectionStatusAsync();
                if (network != NetworkStatus.Success)
                {
                    responseWrapper.SetFailed(
                        new AlertConfig(
                            Lang.Error,
                            ReachabilityService.GetErrorMessage(network)));
                    return responseWrapper;
                }

                switch (account)
                {
                    case AccountType.AuthAnvilOnDemand:
                    {
                        // OnDemand tokens produce 8-digit codes and use the service name as
                        // issuer.
                        saveTokenResponse = await SaveTokenAsync(
                            userName,
                            secretKey,
                            accInfo.ServiceName,
                            8,
                            account);
                        break;
                    }
                    case AccountType.Other:
                    {
                        saveTokenResponse = await SaveTokenAsync(
                            userName,
                            secretKey,
                            string.Empty,
                            6,
                            account);
                        break;
                    }
                    case AccountType.AuthAnvilSoftToken:
                    {
                        // The serial goes in as userName and the PIN as secretKey. An invalid
                        // response ends the call with the validation service's own error alert.
                        var tokenResponse = await tokenValidationService.GetSoftTokenResponse(userName, secretKey);
                        if (!tokenValidationService.IsValidSoftToken(tokenResponse.Result, out var softTokenError))
                        {
                            responseWrapper.SetFailed(softTokenError);
                            return responseWrapper;
                        }

                        // A response of the wrong shape throws ArgumentException, which the outer
                        // catch turns into the generic error alert.
                        var secretKeyDecoded = DecodeToken(tokenResponse.Result);
                        // The URI carries the decoded server secret, not the typed PIN, and this
                        // path does not run the FromBase32 check.
                        var uri = CreateCode(userName, secretKeyDecoded, accInfo.ServiceName, 8);

                        var result = tokenService.ScanCode(uri, account);
                        if (result.Success)
                        {
                            var token = result.Result;
                            var pushRegisterResponse = await RegisterDeviceIfNeededAsync(token);
                            if (pushRegisterResponse.Success)
                            {
                                responseWrapper.SetSuccess(
                                    new AlertConfig(
                                        Lang.Success,
                                        pushRegisterResponse.Result));
                            }
                            else
                            {
                                responseWrapper.SetFailed(
                                    new AlertConfig(
                                        Lang.Error,
                                        pushRegisterResponse.FailResult));
                            }
                        }
                        else
                        {
                            responseWrapper.SetFailed(result.FailResult);
                        }

                        // saveTokenResponse keeps its initial Success = true on this path, so the
                        // check after the switch leaves the soft-token result unchanged.
                        break;
                    }
                    default:
                    {
                        saveTokenResponse = await SaveTokenAsync(
                            userName,
                            secretKey,
                            accInfo.ServiceName,
                            6,
                            account);
                        break;
                    }
                }

                // For the SaveTokenAsync paths, a failure becomes an alert that has only a Message
                // and no title.
                if (saveTokenResponse.Fail)
                {
                    responseWrapper.SetFailed(new AlertConfig { Message = saveTokenResponse.FailResult });
                }

                // On a successful SaveTokenAsync path, the wrapper is still the initial Success =
                // true one, with no AlertConfig set.
                return responseWrapper;
            }
            catch (Exception e)
            {
                Log.LogError(e, e.Message);
                
                // Any exception, including ones from the services, yields a fresh failed wrapper
                // with the generic contact-administrator text.
                var responseWrapper = new ResponseWrapper<AlertConfig, AlertConfig>();
                responseWrapper.SetFailed(new AlertConfig(Lang.Error, Lang.ErrorContactAdministrator));
                return responseWrapper;
            }
        }

        /// <summary>
        /// Accepts only 65-character strings that start with "Y" or "N". The remaining 64 Base64
        /// characters decode to 48 bytes, which are read as UTF-8. Any other input throws.
        /// </summary>
        private static string DecodeToken(string v)
        {
            const int encodedXmlLength = 65;
            if (v.Length == encodedXmlLength && (v.StartsWith("Y") || v.StartsWith("N")))
            {
                var encoded = v[1..];
                var decoded = Convert.FromBase64String(encoded);
                var converted = System.Text.Encoding.UTF8.GetString(decoded);
                return converted;
            }

            throw new ArgumentException("Wrong: " + v);
        }

        /// <summary>
        /// Returns success with the activated text when no registration is needed. Otherwise it
        /// fetches registration info and then registers, stopping at the first failure and passing
        /// that failure's message on.
        /// </summary>
        private async Task<ResponseWrapper<string, string>> RegisterDeviceIfNeededAsync(Pridavex.Core.Entity.Token token)
        {
            var resultWrapper = new ResponseWrapper<string, string>();

            if (!token.IsNeedToRegisterForPushNotification)
            {
                resultWrapper.SetSuccess(Lang.TokenActivated);
                return resultWrapper;
            }

            try
            {
                var responseWrapper = await pushService.GetGcmRegistrationInfoAsync(token);
                if (responseWrapper.Success)
                {
                    var model = responseWrapper.Result;
                    var pushResult = await pushService.RegisterDevice(token, model);
                    if (pushResult.Success)
                    {
                        resultWrapper.SetSuccess(Lang.TokenActivated);
                    }
                    else
                    {
                        resultWrapper.SetFailed(pushResult.FailResult);
                    }
                }
                else
                {
                    resultWrapper.SetFailed(responseWrapper.FailResult);
                }
            }
            catch (Exception e)
            {
                // An exception here is logged and reported as a failure with the generic error.
                Log.LogError(e, e.Message);
                resultWrapper.SetFailed(Lang.ErrorContactAdministrator);
            }

            return resultWrapper;
        }

        /// <summary>
        /// Validates the key as Base32, builds the URI, creates the token and registers for push.
        /// Each failure surfaces as a string message.
        /// </summary>
        private async Task<ResponseWrapper<bool, string>> SaveTokenAsync(
            string username,
            string key,
            string issuer,
            int digits,
            AccountType accountType)
        {
            var responseWrapper = new ResponseWrapper<bool, string>();
            // The decode result matters only as validation here; the decoded bytes and their
            // length are ignored.
            var result = FromBase32(key, SecretBuffer, out var _);
            if (result.Success)
            {
                // The URI receives the key text as typed, including any whitespace or lowercase
                // letters that FromBase32 accepted.
                var uri = CreateCode(username, key, issuer, digits);

                if (uri != null)
                {
                    var scanResult = tokenService.ScanCode(uri, accountType);
                    if (scanResult.Success)
                    {
                        var token = scanResult.Result;
                        var pushResult = await RegisterDeviceIfNeededAsync(token);
                        if (pushResult.Success)
                        {
                            responseWrapper.SetSuccess(true);
                        }
                        else
                        {
                            responseWrapper.SetFailed(pushResult.FailResult);
                        }
                    }
                    else
                    {
                        responseWrapper.SetFailed(scanResult.FailResult.Message);
                    }
                }
                else
                {
                    responseWrapper.SetFailed(Lang.Error);
                }
            }
            else
            {
                // The Base32 failure wrapper is returned as is, so its message (unknown character
                // or character after padding) reaches the user.
                return result;
            }

            return responseWrapper;
        }

        private string CreateCode(string username, string key, string issuer, int digits)
        {
            var format = $"otpauth://totp/{issuer}:{username}?issuer={issuer}&secret={key}&digits={digits}";
            return format;
        }

        /// <summary>
        /// Packs 5-bit Base32 digits into bytes, most significant bit first. Whitespace is skipped
        /// and case is ignored. It writes into output without checking its length.
        /// </summary>
        private ResponseWrapper<bool, string> FromBase32(string base32, byte[] output, out int outputLen)
        {
            var responseWrapper = new ResponseWrapper<bool, string> { Success = true };
            
            int outputIndex = 0;
            outputLen = 0;
            int inputBitsForCurrOutput = 0;
            byte currOutputByte = 0;
            foreach (var c in base32)
            {
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }

                if (c == '=')
                {
                    // '=' signals the end of the stream, possibly present for padding. 
                    // Treat the stream as ended and keep parsing to make sure there's no invalid characters beyond padding.
                    inputBitsForCurrOutput = -1;
                    continue;
                }

                // Any character other than whitespace or another '=' after the first '=' fails the
                // decode.
                if (inputBitsForCurrOutput == -1)
                {
                    responseWrapper.SetFailed($"Character '{c}' found after padding .");
                    return responseWrapper;
                }

                // Uppercasing first means lowercase input matches the alphabet too.
                var val = TokenValidationService.Base32Alphabet.IndexOf(char.ToUpperInvariant(c));
                if (val < 0)
                {
                    responseWrapper.SetFailed($"Unknown character '{c}'.");
                    return responseWrapper;
                }

                // Takes the whole digit while fewer than 3 bits are pending; otherwise takes just
                // enough bits to fill the byte. Trace: digit 1 gives 5 bits pending; digit 2 takes
                // 3 (byte full, 2 kept); digit 3 takes 5, giving 7; digit 4 takes 1 (byte full, 4
                // kept).
                var inputBitsConsumedFromVal = inputBitsForCurrOutput < 3 ? 5 : (8 - inputBitsForCurrOutput);
                var unusedInputBitsFromVal = 5 - inputBitsConsumedFromVal;

                // The byte compound shift drops bits pushed past bit 7, but only bits already
                // emitted sit there.
                currOutputByte <<= inputBitsConsumedFromVal;
                currOutputByte |= (byte)(val >> (5 - inputBitsConsumedFromVal)); // i.e. take the portion of input that fits in currOutput

                inputBitsForCurrOutput += inputBitsConsumedFromVal;

                if (inputBitsForCurrOutput >= 8)
                {
                    output[outputIndex++] = currOutputByte;

                    inputBitsForCurrOutput = unusedInputBitsFromVal;

                    // The leftover low bits of the current digit start the next byte, and
                    // inputBitsForCurrOutput already counts them.
                    currOutputByte = (byte)(val & Base32Bitmask[unusedInputBitsFromVal]); // keep the bits of val that remain unprocessed
                }
            }

            // A partial byte is emitted, zero-filled on the right, only when at least 5 bits are
            // pending. Fewer pending bits, or an '=' having been seen, drop the tail.
            if (inputBitsForCurrOutput > -1 && inputBitsForCurrOutput >= 5)
            {
                currOutputByte <<= 8 - inputBitsForCurrOutput; // add padding; last byte
                output[outputIndex++] = currOutputByte;
            }

            outputLen = outputIndex;
            
            return responseWrapper;
        }

    }
}
