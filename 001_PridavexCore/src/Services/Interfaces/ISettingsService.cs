namespace Pridavex.Core.Services.Interfaces
{
    /// <summary>
    /// Settings service interface.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        bool GetValue(string key);

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">Value.</param>
        void SetValue(string key, bool value);
    }
}
