// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Http): only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>Why an outbound call a plug-in made came to nothing.</summary>
public enum PluginHttpFault { Timeout, MalformedHeaders, RedirectedAway, ConnectFailed, BodyTooLarge }

public sealed class PluginHttpException(PluginHttpFault fault, Exception? inner = null)
    : Exception($"The outbound call failed: {fault}.", inner)
{
    public PluginHttpFault Fault { get; } = fault;
}

/// <summary>
/// How the host lets a plug-in call out: each send and each body read is bounded in time on the
/// host's clock, and a body is bounded in size, so one slow or huge answer cannot hold a plug-in.
/// </summary>
public sealed class PluginHttp(TimeProvider time)
{
    private readonly TimeProvider _time = time ?? throw new ArgumentNullException(nameof(time));

    /// <summary>Sends, reading the headers only; the caller's own cancellation propagates unchanged.</summary>
    public async Task<HttpResponseMessage> SendAsync(HttpClient client, HttpRequestMessage request, TimeSpan timeout, CancellationToken ct)
    {
        using var deadline = new CancellationTokenSource(timeout, _time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, deadline.Token);
        try
        {
            return await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, linked.Token);
        }
        catch (OperationCanceledException e) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.Timeout, e);
        }
        catch (HttpRequestException e)
        {
            throw new PluginHttpException(e.HttpRequestError is HttpRequestError.InvalidResponse
                ? PluginHttpFault.MalformedHeaders : PluginHttpFault.ConnectFailed, e);
        }
    }

    /// <summary>An answer whose final request went to another scheme, host or port was redirected away.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri called)
    {
        var final = response.RequestMessage?.RequestUri;
        if (final is not null && Uri.Compare(final, called,
                UriComponents.Scheme | UriComponents.Host | UriComponents.Port,
                UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
            throw new PluginHttpException(PluginHttpFault.RedirectedAway);
    }

    /// <summary>Reads the body, refusing one past maxBytes or one that takes longer than the timeout.</summary>
    public async Task<byte[]> ReadBoundedAsync(HttpResponseMessage response, int maxBytes, TimeSpan timeout, CancellationToken ct)
    {
        if (response.Content.Headers.ContentLength > maxBytes)
            throw new PluginHttpException(PluginHttpFault.BodyTooLarge);
        using var deadline = new CancellationTokenSource(timeout, _time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, deadline.Token);
        try
        {
            await using var stream = await response.Content.ReadAsStreamAsync(linked.Token);
            using var body = new MemoryStream();
            var buffer = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(buffer, linked.Token)) > 0)
            {
                if (body.Length + read > maxBytes)
                    throw new PluginHttpException(PluginHttpFault.BodyTooLarge);
                body.Write(buffer, 0, read);
            }
            return body.ToArray();
        }
        catch (OperationCanceledException e) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.Timeout, e);
        }
        catch (HttpRequestException e)
        {
            throw new PluginHttpException(PluginHttpFault.ConnectFailed, e);
        }
    }
}
