namespace Pridavex.Core.ViewModels
{
    /// <summary>
    /// Scanner view model.
    /// </summary>
    /// <seealso cref="IBaseViewModel" />
    public interface IScannerViewModel
    {
        /// <summary>
        /// Processes the barcode.
        /// </summary>
        /// <param name="barcode">The barcode.</param>
        void ProcessBarcode(string barcode);
    }
}
