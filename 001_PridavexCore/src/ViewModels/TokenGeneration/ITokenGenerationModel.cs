namespace Pridavex.Core.ViewModels.TokenGeneration
{
    using System;
    using Enums;

    /// <summary>
    /// Token generation view model.
    /// </summary>
    /// <seealso cref="IBaseViewModel" />
    public interface ITokenGenerationModel
    {
        /// <summary>
        /// Gets the next code.
        /// </summary>
        /// <param name="code">The token token.</param>
        string GetNextCodeString(CodeInfo code);

        /// <summary>
        /// Shows the next code info action.
        /// </summary>
        /// <param name="accountType">Account type.</param>
        /// <returns>is On-Prem with password</returns>
        bool IsOnPremPasswordIssuer(AccountType accountType);

        /// <summary>
        /// Gets On-Prem Password. CH - confirmation hostname.
        /// </summary>
        /// <param name="token">CH token secret.</param>
        string GetOnPremCode(CodeInfo token);

        /// <summary>
        /// Copies to clipboard.
        /// </summary>
        /// <param name="code">Code to be copied.</param>
        void CopyToClipboard(string code);

        /// <summary>
        /// Gets the elapsed progress in seconds and as timestamp.
        /// </summary>
        /// <param name="interval">The interval.</param>
        (int elapsedSeconds, TimeSpan duration) GetElapsedProgressInfo(int interval);
    }
}
