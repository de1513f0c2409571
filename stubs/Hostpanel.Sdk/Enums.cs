// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Enums): only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Enums;

public enum PluginHealth { Healthy, Degraded, Unhealthy }

public enum PaymentCancelOutcome { Cancelled, AlreadyCancelled, TooLate }

public enum GatewayPaymentState { Pending, Succeeded, Failed, Cancelled, Reversed }

public enum StoredChargeOutcome { Succeeded, Refused, Uncertain }

public enum SaveMethodMode { Redirect }

public enum SavedMethodKind { BankAccount }
