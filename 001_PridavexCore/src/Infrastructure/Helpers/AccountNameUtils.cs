/*
 * Returns "Passly" when the issuer equals "AuthAnvil On Demand" in any letter case, and returns
 * every other issuer string unchanged.
 */
namespace Pridavex.Core.Infrastructure.Helpers;

public static class AccountNameUtils
{
    private const string AuthAnvilOnDemand = "AuthAnvil On Demand";
    private const string Passly = "Passly";

    public static string AuthAnvilOnDemandToPassly(string issuer)
    {
        if (issuer.Equals(AuthAnvilOnDemand, StringComparison.OrdinalIgnoreCase))
        {
            return Passly;
        }

        return issuer;
    }
}
