/*
 * Round-trips a JSON answer through sign-then-encrypt: it is signed as a JWS with a device RSA
 * key, wrapped in a JWE to a server key, then opened in reverse order with the server's private
 * key and the device's public key. The keys are rebuilt from their stored strings, and the test
 * checks the header and the five-part compact form. The server-side helper must open the result
 * too, while a third key pair must fail at both steps.
 */
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Pridavex.AuthServer;
using Pridavex.Core.Interfaces.Cryptography;
using Pridavex.Core.Services.Cryptography;
using Xunit;

namespace Pridavex.Tests;

public class JweTests
{
    private readonly CryptographyService crypto = new();

    [Fact]
    public void Answer_signed_then_encrypted_opens_only_with_the_right_keys()
    {
        const string payload = "{\"Allowed\":\"True\",\"AuthId\":\"a1\"}";
        string devicePrivate, devicePublic, serverPrivate, serverPublic, otherPrivate, otherPublic;
        using (RSAKeyBase device = crypto.GenerateKey(1024), server = crypto.GenerateKey(2048), other = crypto.GenerateKey(2048))
        {
            (devicePrivate, devicePublic) = (device.ToPrivateKey(), device.ToPublicKey());
            (serverPrivate, serverPublic) = (server.ToPrivateKey(), server.ToPublicKey());
            (otherPrivate, otherPublic) = (other.ToPrivateKey(), other.ToPublicKey());
        }

        // Signed with the device key, then encrypted to the server key, from the stored key strings.
        string jws, jwe;
        using (var signer = crypto.CreatePrivateKeyInstance(devicePrivate))
        using (var recipient = crypto.CreatePublicKeyInstance(serverPublic))
        {
            jws = JWE.Encode(payload, signer, JwsAlgorithm.RS256);
            jwe = JWE.Encode(jws, recipient, JweAlgorithm.RSA_OAEP, JweEncryption.A256GCM, JweCompression.DEF);
        }

        // The first dot-separated part is the base64url header, decoded to JSON to read alg, enc
        // and zip.
        var header = JObject.Parse(Encoding.UTF8.GetString(RSAKeyBase.FromBase64Url(jwe.Split('.')[0])));
        Assert.Equal(("RSA-OAEP", "A256GCM", "DEF"), ((string)header["alg"], (string)header["enc"], (string)header["zip"]));
        Assert.Equal(5, jwe.Split('.').Length);

        using (var serverKey = crypto.CreatePrivateKeyInstance(serverPrivate))
        using (var deviceKey = crypto.CreatePublicKeyInstance(devicePublic))
        {
            Assert.Equal(payload, JWE.Decode(JWE.Decode(jwe, serverKey), deviceKey));
        }

        // The server stand-in opens it the same way.
        Assert.Equal(payload, PayloadCrypto.OpenAnswer(jwe, PayloadCrypto.FromPrivateKeyString(serverPrivate), devicePublic));

        using (var wrongServer = crypto.CreatePrivateKeyInstance(otherPrivate))
        using (var wrongDevice = crypto.CreatePublicKeyInstance(otherPublic))
        {
            // A wrong private key must fail decryption, and a wrong public key must fail the
            // signature check.
            Assert.ThrowsAny<CryptographicException>(() => JWE.Decode(jwe, wrongServer));
            Assert.Throws<Jose.IntegrityException>(() => JWE.Decode(jws, wrongDevice));
        }
    }
}
