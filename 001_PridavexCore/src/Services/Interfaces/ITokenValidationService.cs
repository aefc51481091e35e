namespace Pridavex.Core.Services.Interfaces
{
    using System.Threading.Tasks;
    using Entity;
    using Enums;
    using Infrastructure;
    using PromptService.Configs;

    /// <summary>
    /// Defines methods for validating tokens, user credentials, and retrieving API models based on various parameters.
    /// </summary>
    public interface ITokenValidationService
    {
        /// <summary>
        /// Determines whether the specified username is valid according to the application's validation rules.
        /// </summary>
        /// <param name="userName">The username to validate.</param>
        /// <returns><see langword="true"/> if the username is valid; otherwise, <see langword="false"/>.</returns>
        bool IsValidUserName(string userName);

        /// <summary>
        /// Determines whether the specified service name is valid according to the application's validation criteria.
        /// </summary>
        /// <param name="serviceName">The service name to validate.</param>
        /// <returns><see langword="true"/> if the service name is valid; otherwise, <see langword="false"/>.</returns>
        bool IsValidServiceName(string serviceName);

        /// <summary>
        /// Determines whether the specified secret key is valid for the given account type according to the
        /// application's validation rules.
        /// </summary>
        /// <param name="secretKey">The secret key to validate.</param>
        /// <param name="accountType">The account type for which the secret key is being validated.</param>
        /// <returns>true if the secret key is valid for the specified account type; otherwise, false.</returns>
        bool IsValidSecretKey(string secretKey, AccountType accountType);

        /// <summary>
        /// Determines whether the specified soft token is valid and returns additional alert configuration if validation
        /// fails.
        /// </summary>
        /// <param name="softToken">The soft token to validate.</param>
        /// <param name="additionalValidationMessage">When this method returns, contains an AlertConfig with information about the validation failure, or null if
        /// the soft token is valid.</param>
        /// <returns>true if the soft token is valid; otherwise, false.</returns>
        bool IsValidSoftToken(string softToken, out AlertConfig? additionalValidationMessage);

        /// <summary>
        /// Asynchronously retrieves a software token response.
        /// </summary>
        /// <param name="serialNumber">The serial number of the software token to retrieve.</param>
        /// <param name="activationPin">The activation PIN of the software token.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a ResponseWrapper with the
        /// response.</returns>
        Task<ResponseWrapper<string, string>> GetSoftTokenResponse(string serialNumber, string activationPin);

        /// <summary>
        /// Gets information about the maximum allowed length for specific edit fields associated with the specified
        /// account type.
        /// </summary>
        /// <param name="accountType">The type of account for which to retrieve edit field length information.</param>
        /// <returns>A tuple containing the maximum length for the username field and the secret key field, respectively.</returns>
        (int, int) GetEditFieldsLengthInfo(AccountType accountType);
    }
}
