/*
 * Holds one account entry for a bindable list. Plain properties carry the account's identity,
 * service display data and token settings, and only IsReorderButtonVisible raises a change
 * notification through SetProperty.
 */
using Pridavex.Core.Enums;
using MvvmCross.ViewModels;

namespace Pridavex.Core.ViewModels.Main;

public class MainListItem : MvxNotifyPropertyChanged
{
    private bool isReorderButtonVisible;
    private bool isServiceDomainVisible;

    public string Id { get; set; }
    public string UserName { get; set; }
    public string ServiceName { get; set; }
    public string ServiceDomain { get; set; }
    public string ImageName { get; set; }
    public string TokenId { get; set; }
    public string SecretKey { get; set; }
    public int DigitsCount { get; set; }
    public int ExpirationTimeInSec { get; set; }
    public AccountType AccountType { get; set; }

    public bool IsReorderButtonVisible
    {
        get => isReorderButtonVisible;
        set => SetProperty(ref isReorderButtonVisible, value);
    }

    public bool IsServiceDomainVisible
    {
        // Computed on each read, so a null or empty ServiceDomain gives false and any other text
        // gives true.
        get => !string.IsNullOrEmpty(ServiceDomain);
    }
}
