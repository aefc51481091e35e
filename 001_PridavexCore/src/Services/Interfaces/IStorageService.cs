/*
 * Extends the byte-array secure storage contract with task-returning counterparts, plus string and
 * generic typed store and retrieve variants.
 */
namespace Pridavex.Core.Services.Interfaces
{
    public interface IStorageService : ISecureStorage
    {
        Task<bool> ContainsAsync(string key);

        Task StoreAsync(string key, byte[] value);

        Task<string> RetrieveStringAsync(string key);

        Task<byte[]> RetrieveAsync(string key);

        /// <summary>
        /// How stored data is turned into T is left to the implementing class.
        /// </summary>
        Task<T> RetrieveAsync<T>(string key);

        Task StoreAsync(string key, string value);

        Task DeleteAsync(string key);

        string RetrieveString(string key);

        T Retrieve<T>(string key);

        void Store(string key, string value);
    }
}
