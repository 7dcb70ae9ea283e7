// Stand-in for the cloud relay the app uses for off-premise access: its key service
// (/relaykey/connect/token with client credentials, /relaykey/api/RelayAccess/requestkey issuing a
// user's send key) and the relay itself (/relay/{HcNamespace}/{HcName}/...), which checks the
// ServiceBusAuthorization shared access signature on every request and hands valid requests to
// the server's own handlers ("connect/token" stays, every other path gets its "api/" back).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public static class RelayEndpoints
    {
        public const string RelayPrefix = "/relay/";
        public const string KeyServicePrefix = "/relaykey/";
        public const string AuthorizationHeader = "ServiceBusAuthorization";
        private const string InvalidTokenBody = "{\"error\":{\"code\":\"TokenMissingOrInvalid\",\"message\":\"The ServiceBusAuthorization token is missing or invalid.\"}}";

        /// <summary>
        /// Must run before routing: it rewrites a valid relay request's path to the server's path.
        /// </summary>
        public static void UseRelay(WebApplication app, ServerState state)
        {
            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value ?? "";
                if (!path.StartsWith(RelayPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    await next();
                    return;
                }

                var relay = state.Settings.Relay;
                var parts = path.Substring(RelayPrefix.Length).Split('/', 3);
                if (parts.Length < 3
                    || !string.Equals(parts[0], relay.HcNamespace, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(parts[1], relay.HcName, StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }

                if (!IsValidSasToken(context.Request.Headers[AuthorizationHeader].ToString(), state))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(InvalidTokenBody);
                    return;
                }

                var rest = parts[2];
                context.Request.Path = string.Equals(rest, "connect/token", StringComparison.OrdinalIgnoreCase) ? "/connect/token" : "/api/" + rest;
                await next();
            });
        }

        public static void MapKeyService(WebApplication app, ServerState state)
        {
            app.MapPost(KeyServicePrefix + "connect/token", async (HttpContext context) =>
            {
                var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
                if (form["grant_type"] != "client_credentials")
                {
                    return Error("unsupported_grant_type");
                }
                if (!string.IsNullOrEmpty(state.Settings.Relay.ClientId) && form["client_id"] != state.Settings.Relay.ClientId)
                {
                    return Error("invalid_client");
                }

                return ApiEndpoints.Json(new JsonObject
                {
                    ["access_token"] = state.IssueRelayAccessToken(),
                    ["token_type"] = "Bearer",
                    ["expires_in"] = 3600,
                });
            });

            app.MapPost(KeyServicePrefix + "api/RelayAccess/requestkey", async (HttpContext context) =>
            {
                if (!state.IsRelayAccessToken(ApiEndpoints.BearerToken(context)))
                {
                    return Results.Unauthorized();
                }

                var relay = state.Settings.Relay;
                var request = await context.Request.ReadFromJsonAsync<RelayKeyRequest>();
                if (!string.IsNullOrEmpty(request?.HcNamespace) && !string.Equals(request.HcNamespace, relay.HcNamespace, StringComparison.OrdinalIgnoreCase)
                    || !string.IsNullOrEmpty(request?.HcName) && !string.Equals(request.HcName, relay.HcName, StringComparison.OrdinalIgnoreCase))
                {
                    return KeyReply(null, 3, StatusCodes.Status404NotFound);
                }

                var user = state.FindUser(request?.UserName);
                if (user == null)
                {
                    return KeyReply(null, 2, StatusCodes.Status403Forbidden);
                }

                var key = state.GetOrCreateSendKey(user.Username);
                return KeyReply(new JsonObject
                {
                    ["HcName"] = relay.HcName,
                    ["HcNamespace"] = relay.HcNamespace,
                    ["SendKey"] = new JsonObject
                    {
                        ["Name"] = relay.KeyName,
                        ["PrimaryKey"] = key.PrimaryKey,
                        ["SecondaryKey"] = key.SecondaryKey,
                    },
                    ["State"] = 1,
                }, 0, StatusCodes.Status200OK);
            });

            app.MapPost("/admin/relay/{username}/rotatekey", (string username) =>
            {
                var key = state.RotateSendKey(username);
                return ApiEndpoints.Json(new JsonObject { ["PrimaryKey"] = key.PrimaryKey, ["SecondaryKey"] = key.SecondaryKey });
            });
        }

        /// <summary>
        /// "SharedAccessSignature sr={url-encoded resource URI}&amp;sig={url-encoded base64
        /// HMAC-SHA256}&amp;se={unix seconds}&amp;skn={key name}", signed over the sr value as sent
        /// + "\n" + se with the UTF-8 bytes of a current send key. The resource URI must name the
        /// relay: host HcNamespace or HcNamespace.anything and path /HcName, or a path ending in
        /// /HcNamespace/HcName (any scheme).
        /// </summary>
        public static bool IsValidSasToken(string token, ServerState state)
        {
            const string scheme = "SharedAccessSignature ";
            if (string.IsNullOrEmpty(token) || !token.StartsWith(scheme, StringComparison.Ordinal))
            {
                return false;
            }

            var fields = new Dictionary<string, string>();
            foreach (var pair in token.Substring(scheme.Length).Split('&'))
            {
                var separator = pair.IndexOf('=');
                if (separator > 0)
                {
                    fields[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1);
                }
            }

            var relay = state.Settings.Relay;
            if (!fields.TryGetValue("sr", out var resource) || !fields.TryGetValue("sig", out var signature)
                || !fields.TryGetValue("se", out var expiry) || !fields.TryGetValue("skn", out var keyName)
                || keyName != relay.KeyName
                || !long.TryParse(expiry, out var expirySeconds)
                || expirySeconds < new DateTimeOffset(state.Clock()).ToUnixTimeSeconds()
                || !NamesRelay(Uri.UnescapeDataString(resource), relay))
            {
                return false;
            }

            byte[] signatureBytes;
            try
            {
                signatureBytes = Convert.FromBase64String(Uri.UnescapeDataString(signature));
            }
            catch (FormatException)
            {
                return false;
            }

            var data = Encoding.UTF8.GetBytes(resource + "\n" + expiry);
            return state.ValidSendKeys().Any(key =>
                CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), data), signatureBytes));
        }

        /// <summary>
        /// The token IsValidSasToken accepts, made the standard way (for tests and checks).
        /// </summary>
        public static string CreateSasToken(string resourceUri, string keyName, string key, DateTimeOffset expiry)
        {
            var encodedResource = Uri.EscapeDataString(resourceUri);
            var seconds = expiry.ToUnixTimeSeconds().ToString();
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(encodedResource + "\n" + seconds)));
            return $"SharedAccessSignature sr={encodedResource}&sig={Uri.EscapeDataString(signature)}&se={seconds}&skn={keyName}";
        }

        private static bool NamesRelay(string resource, RelaySettings relay)
        {
            if (!Uri.TryCreate(resource, UriKind.Absolute, out var uri))
            {
                return false;
            }

            // The cloud's form names the namespace in the host; on this machine the relay is
            // reached at .../relay/{HcNamespace}/{HcName}, so that path names it too.
            var host = uri.Host;
            var path = uri.AbsolutePath.TrimEnd('/');
            var hostMatches = string.Equals(host, relay.HcNamespace, StringComparison.OrdinalIgnoreCase)
                || host.StartsWith(relay.HcNamespace + ".", StringComparison.OrdinalIgnoreCase);
            // NamesRelay requires the path to be exactly /HcName under a namespace host, so a
            // token whose sr names only the namespace root is refused here. Azure Relay accepts
            // such a namespace-scoped token for every hybrid connection in that namespace.
            return hostMatches && string.Equals(path.Trim('/'), relay.HcName, StringComparison.OrdinalIgnoreCase)
                || path.EndsWith("/" + relay.HcNamespace + "/" + relay.HcName, StringComparison.OrdinalIgnoreCase);
        }

        private static IResult KeyReply(JsonObject hybridConnection, int responseState, int statusCode)
        {
            var body = new JsonObject { ["HybridConnection"] = hybridConnection, ["ResponseState"] = responseState };
            return Results.Content(body.ToJsonString(), "application/json", statusCode: statusCode);
        }

        private static IResult Error(string error)
        {
            return Results.Content(new JsonObject { ["error"] = error }.ToJsonString(), "application/json", statusCode: 400);
        }

        private class RelayKeyRequest
        {
            public string HcNamespace { get; set; }
            public string HcNamespaceConcat { get; set; }
            public string HcName { get; set; }
            public string Address { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string PhoneIdentifier { get; set; }
            public string PhoneIdentifierType { get; set; }
            public string Key { get; set; }
            public string KeyName { get; set; }
        }
    }
}
