/*
 * Compares main-list rows field by field, after handling reference equality and nulls. The hash
 * uses only some of the compared fields, so rows that are equal still always hash alike.
 */
namespace Pridavex.Core.ViewModels.Main;

/// <summary>
/// Two rows are equal when they carry the same data, so only changed rows need replacing.
/// </summary>
public class MainListItemEqualityComparer : IEqualityComparer<MainListItem>
{
    public bool Equals(MainListItem x, MainListItem y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x is null || y is null)
        {
            return false;
        }

        return x.Id == y.Id
            && x.UserName == y.UserName
            && x.ServiceName == y.ServiceName
            && x.ServiceDomain == y.ServiceDomain
            && x.ImageName == y.ImageName
            && x.TokenId == y.TokenId
            && x.SecretKey == y.SecretKey
            && x.DigitsCount == y.DigitsCount
            && x.ExpirationTimeInSec == y.ExpirationTimeInSec
            && x.AccountType == y.AccountType
            && x.IsReorderButtonVisible == y.IsReorderButtonVisible;
    }

    public int GetHashCode(MainListItem obj)
    {
        // Rows that differ only in fields such as ImageName or SecretKey share a hash and are told
        // apart by Equals.
        return HashCode.Combine(obj.Id, obj.UserName, obj.ServiceName, obj.TokenId, obj.AccountType);
    }
}
