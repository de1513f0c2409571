namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Configuration;

/// <summary>
/// Setting names. The access token and the webhook secret each have one key per mode.
/// </summary>
internal static class GoCardlessConfigKeys
{
    public const string SandboxAccessToken = "sandbox_access_token";

    /// The live environment's counterpart to [SandboxAccessToken].
    public const string LiveAccessToken = "live_access_token";

    /// The key the *sandbox* environment's webhooks are authenticated with.
    public const string SandboxWebhookSecret = "sandbox_webhook_secret";

    /// The webhook counterpart to [LiveAccessToken].
    public const string LiveWebhookSecret = "live_webhook_secret";

    /// <summary>
    /// Decides which of each sandbox or live pair applies.
    /// </summary>
    public const string Mode = "mode";
    public const string Currency = "currency";
    public const string BankDebitFallback = "bank_debit_fallback";
}
