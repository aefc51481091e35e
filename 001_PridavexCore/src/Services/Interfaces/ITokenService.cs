namespace Pridavex.Core.Services.Interfaces
{
    using System.Collections.Generic;
    using Entity;
    using Enums;
    using Infrastructure;
    using PromptService.Configs;

    /// <summary>
    /// The token service.
    /// </summary>
    public interface ITokenService
    {
        /// <summary>
        /// Gets the tokens from db.
        /// </summary>
        /// <returns>The tokens.</returns>
        List<Token> GetTokens();

        /// <summary>
        /// Scans the QR code barcode.
        /// </summary>
        /// <param name="barcode">The barcode.</param>
        /// <param name="force">Force with specif AccountType.</param>
        /// <returns>Sucessfull or not</returns>
        ResponseWrapper<Token?, AlertConfig> ScanCode(string barcode, AccountType force = AccountType.Unspecified);

        /// <summary>
        /// Deletes the token.
        /// </summary>
        /// <param name="tokenId">Id of the token.</param>
        void DeleteToken(string tokenId);

        /// <summary>
        /// Marks the token as approved.
        /// </summary>
        /// <param name="tokenId">Id of edited token.</param>
        void MarkTokenApproved(string tokenId);
    }
}
