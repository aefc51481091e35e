namespace Pridavex.Core.Services.Interfaces
{
    /// <summary>
    /// Provides methods for securely storing, retrieving, and deleting values associated with unique keys.
    /// </summary>
    public interface ISecureStorage
    {
        /// <summary>
        /// Stores data securely.
        /// </summary>
        /// <param name="key">Element key.</param>
        /// <param name="value">Data bytes to be stored securely.</param>
        void Store(string key, byte[] value);

        /// <summary>
        /// Retrieves securely stored data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The retrieved data bytes.</returns>
        byte[] Retrieve(string key);

        /// <summary>
        /// Deletes the specified key.
        /// </summary>
        /// <param name="key">Key to be deleted.</param>
        void Delete(string key);

        /// <summary>
        /// Determines whether the specified key is contained.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if the specified key is contained; otherwise, <c>false</c>.</returns>
        bool Contains(string key);
    }
}
