// Stand-in for GoCardless's API, which can't be reached from here: an in-process handler with real state.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GoCardlessApi;

/// <summary>
/// The HttpMessageHandler a named HttpClient sends through in place of the network. Each request
/// goes to the environment its host names; the state lives here, so it outlives any one HttpClient.
/// </summary>
public sealed class GoCardlessApiStub(
    string sandboxAccessToken, string sandboxWebhookSecret, string liveAccessToken, string liveWebhookSecret)
    : HttpMessageHandler
{
    public GoCardlessEnvironment Sandbox { get; } =
        new("api-sandbox.gocardless.com", "pay-sandbox.gocardless.com", sandboxAccessToken, sandboxWebhookSecret);

    public GoCardlessEnvironment Live { get; } =
        new("api.gocardless.com", "pay.gocardless.com", liveAccessToken, liveWebhookSecret);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var uri = request.RequestUri!;
        // Any other host is one this stand-in does not serve, as a name that does not resolve.
        var environment = uri.Host == Sandbox.ApiHost ? Sandbox
            : uri.Host == Live.ApiHost ? Live
            : throw new HttpRequestException(HttpRequestError.NameResolutionError, $"GoCardless: no such host {uri.Host}.");
        var body = request.Content is null ? null : await request.Content.ReadAsStringAsync(ct);
        var idempotencyKey = request.Headers.TryGetValues("Idempotency-Key", out var keys) ? keys.First() : null;
        var (status, answer) = environment.Answer(
            request.Method, uri, request.Headers.Authorization?.Parameter, idempotencyKey, body);
        return new HttpResponseMessage(status)
        {
            Content = new StringContent(answer.ToJsonString(), Encoding.UTF8, "application/json"),
            RequestMessage = request,
        };
    }
}

/// <summary>What GoCardless answers with when it refuses a request.</summary>
internal sealed class GoCardlessApiError(HttpStatusCode status, string type, string reason, string? conflictingId = null)
    : Exception($"GoCardless: {type} ({reason}).")
{
    public HttpStatusCode Status { get; } = status;

    public JsonObject ToJson() => new()
    {
        ["error"] = new JsonObject
        {
            ["type"] = type,
            ["code"] = (int)Status,
            ["message"] = Message,
            ["errors"] = new JsonArray(new JsonObject
            {
                ["reason"] = reason,
                ["message"] = Message,
                ["links"] = conflictingId is null ? null : new JsonObject { ["conflicting_resource_id"] = conflictingId },
            }),
        },
    };
}

/// <summary>The answer a stand-in delivery carries: the body GoCardless would POST, and its signature header.</summary>
public sealed record GoCardlessWebhookDelivery(string Body, string Signature);
