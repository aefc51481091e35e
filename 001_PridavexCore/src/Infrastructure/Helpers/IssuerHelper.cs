/*
 * Maps an issuer title to an Issuer value by exact, case-sensitive match on three known titles;
 * any other title, including null, gives Issuer.None.
 */
namespace Pridavex.Core.Infrastructure.Helpers;

using Enums;

public static class IssuerHelper
{
    public static Issuer GetIssuerType(string issuerTitle)
    {
        return issuerTitle switch
        {
            "AuthAnvil SoftToken" => Issuer.AuthAnvilSoftToken,
            "AuthAnvil On Demand" => Issuer.AuthAnvilOnDemand,
            "Other" => Issuer.Other,
            _ => Issuer.None,
        };
    }
}
