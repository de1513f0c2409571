// Stand-in for GoCardless's API, which can't be reached from here: an in-process handler with real state.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace GoCardlessApi;

/// <summary>
/// One GoCardless environment (sandbox or live): its own data, the access token it accepts and
/// its webhook secret. Besides the API calls it has the three calls that stand in for the payer,
/// the bank and GoCardless's webhook sender.
/// </summary>
public sealed class GoCardlessEnvironment
{
    private const string ResourceNotFound = "resource_not_found";
    private const string InvalidState = "invalid_state";
    private const string InvalidApiUsage = "invalid_api_usage";
    private const int DefaultLimit = 50;
    private const int MaxLimit = 500;

    // Ids are unique across every environment in the process, as GoCardless's are across its own.
    private static int s_lastId;

    private readonly object _gate = new();
    private readonly string _accessToken;
    private readonly string _webhookSecret;
    private readonly Dictionary<string, List<JsonObject>> _resources = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _idempotencyKeys = new(StringComparer.Ordinal);
    private readonly List<JsonObject> _events = [];
    private int _delivered;

    internal GoCardlessEnvironment(string apiHost, string payHost, string accessToken, string webhookSecret)
    {
        ApiHost = apiHost;
        PayHost = payHost;
        _accessToken = accessToken;
        _webhookSecret = webhookSecret;
        Make("creditors", "CR", new JsonObject());
    }

    public string ApiHost { get; }

    public string PayHost { get; }

    /// <summary>
    /// The payer completes the hosted page: the request's customer (made here unless it links one),
    /// a bank account, an active mandate and, for a payment request, a payment under that mandate.
    /// Returns the payment's id, or null for a mandate-only request.
    /// </summary>
    public string? CompleteHostedPage(string billingRequestId, string bankName, string accountNumberEnding)
    {
        lock (_gate)
        {
            var request = Find("billing_requests", billingRequestId);
            if ((string?)request["status"] != "pending")
                throw new InvalidOperationException($"GoCardless: billing request {billingRequestId} is {request["status"]}.");
            var links = (JsonObject)request["links"]!;
            var customer = (string?)links["customer"]
                ?? Make("customers", "CU", new JsonObject { ["metadata"] = new JsonObject() });
            var account = Make("customer_bank_accounts", "BA", new JsonObject
            {
                ["bank_name"] = bankName,
                ["account_number_ending"] = accountNumberEnding,
                ["links"] = new JsonObject { ["customer"] = customer },
            });
            // In this stub the mandate is active the moment the page is completed, unlike
            // GoCardless, where a new mandate starts in a pending state and becomes active only
            // after submission to the bank.
            var mandate = Make("mandates", "MD", new JsonObject
            {
                ["status"] = "active",
                ["links"] = new JsonObject { ["customer"] = customer, ["customer_bank_account"] = account },
            });
            links["customer"] = customer;
            if (request["mandate_request"] is not null)
                links["mandate_request_mandate"] = mandate;
            string? payment = null;
            if (request["payment_request"] is JsonObject asked)
            {
                payment = MakePayment(mandate, asked["amount"]!.GetValue<long>(), (string)asked["currency"]!,
                    (string?)asked["description"], new JsonObject());
                links["payment_request_payment"] = payment;
            }
            request["status"] = "fulfilled";
            Record("billing_requests", "fulfilled", "billing_request", billingRequestId);
            return payment;
        }
    }

    /// <summary>The bank moves a payment on: confirmed, paid_out, failed, charged_back and so on.</summary>
    public void MovePayment(string paymentId, string status)
    {
        lock (_gate)
        {
            Find("payments", paymentId)["status"] = status;
            Record("payments", status, "payment", paymentId);
        }
    }

    /// <summary>
    /// GoCardless's webhook sender: the events not delivered yet as one body, with the hex
    /// HMAC-SHA256 of that body under the environment's webhook secret.
    /// </summary>
    public GoCardlessWebhookDelivery DeliverWebhook()
    {
        lock (_gate)
        {
            var events = new JsonArray(_events.Skip(_delivered).Select(e => (JsonNode)e.DeepClone()).ToArray());
            _delivered = _events.Count;
            var body = new JsonObject { ["events"] = events }.ToJsonString();
            var signature = Convert.ToHexStringLower(
                HMACSHA256.HashData(Encoding.UTF8.GetBytes(_webhookSecret), Encoding.UTF8.GetBytes(body)));
            return new GoCardlessWebhookDelivery(body, signature);
        }
    }

    internal (HttpStatusCode Status, JsonObject Body) Answer(
        HttpMethod method, Uri uri, string? bearerToken, string? idempotencyKey, string? body)
    {
        try
        {
            if (bearerToken != _accessToken)
                throw new GoCardlessApiError(HttpStatusCode.Unauthorized, InvalidApiUsage, "access_token_not_found");
            var path = uri.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var query = HttpUtility.ParseQueryString(uri.Query);
            lock (_gate)
                return Route(method.Method, path, query, idempotencyKey, body);
        }
        catch (GoCardlessApiError error)
        {
            return (error.Status, error.ToJson());
        }
    }

    private (HttpStatusCode, JsonObject) Route(
        string method, string[] path, System.Collections.Specialized.NameValueCollection query, string? key, string? body)
    {
        var collection = path[0];
        var customer = query["customer"];
        switch (method, path.Length)
        {
            case ("GET", 1) when collection == "payments":
                return Ok(Page(collection, p => MandateCustomer(p) == customer, query));
            case ("GET", 1) when collection == "refunds":
                return Ok(Page(collection, r => (string?)r["links"]!["payment"] == query["payment"], query));
            case ("GET", 1) when collection == "creditors":
                return Ok(Page(collection, _ => true, query));
            case ("GET", 1) when collection is "billing_requests" or "mandates" or "customer_bank_accounts":
                return Ok(Page(collection, r => (string?)r["links"]!["customer"] == customer, query));
            // In this stub, GET by id is routed only for these collections, so GET
            // customer_bank_accounts/{id} or creditors/{id} gets path_not_found, unlike
            // GoCardless, which serves both.
            case ("GET", 2) when collection is "billing_requests" or "customers" or "mandates" or "payments" or "refunds":
                return Ok(One(collection, Find(collection, path[1])));
            case ("POST", 1) when collection == "billing_requests":
                return Created(collection, CreateBillingRequest(Input(body, collection), key));
            case ("POST", 1) when collection == "billing_request_flows":
                return (HttpStatusCode.Created, One(collection, CreateFlow(Input(body, collection))));
            case ("POST", 1) when collection == "customers":
                return Created(collection, Idempotent(collection, key, () => Make(collection, "CU", Input(body, collection))));
            case ("POST", 1) when collection == "payments":
                return Created(collection, CreatePayment(Input(body, collection), key));
            case ("POST", 1) when collection == "refunds":
                return Created(collection, CreateRefund(Input(body, collection), key));
            case ("PUT", 2) when collection == "customers":
                return Ok(One(collection, UpdateCustomer(path[1], Input(body, collection))));
            case ("POST", 4) when path[2] == "actions" && path[3] == "cancel":
                return Ok(One(collection, Cancel(collection, path[1])));
            default:
                throw new GoCardlessApiError(HttpStatusCode.NotFound, InvalidApiUsage, "path_not_found");
        }
    }

    private string CreateBillingRequest(JsonObject input, string? key) => Idempotent("billing_requests", key, () =>
    {
        var customer = (string?)input["links"]?["customer"];
        if (customer is not null)
            Find("customers", customer);
        return Make("billing_requests", "BRQ", new JsonObject
        {
            ["status"] = "pending",
            ["payment_request"] = input["payment_request"]?.DeepClone(),
            ["mandate_request"] = input["mandate_request"]?.DeepClone(),
            ["fallback_enabled"] = input["fallback_enabled"]?.DeepClone(),
            ["metadata"] = input["metadata"]?.DeepClone() ?? new JsonObject(),
            ["links"] = new JsonObject { ["customer"] = customer },
        });
    });

    // A flow is only the hosted page's address for a billing request, on the environment's pay host.
    private JsonObject CreateFlow(JsonObject input)
    {
        var billingRequest = (string?)input["links"]?["billing_request"] ?? "";
        Find("billing_requests", billingRequest);
        var id = NextId("BRF");
        return new JsonObject
        {
            ["id"] = id,
            ["authorisation_url"] = $"https://{PayHost}/billing/static/flow?id={id}",
            ["redirect_uri"] = input["redirect_uri"]?.DeepClone(),
            ["exit_uri"] = input["exit_uri"]?.DeepClone(),
            ["links"] = new JsonObject { ["billing_request"] = billingRequest },
        };
    }

    private string CreatePayment(JsonObject input, string? key) => Idempotent("payments", key, () =>
    {
        var mandateId = (string?)input["links"]?["mandate"] ?? "";
        if ((string?)Find("mandates", mandateId)["status"] != "active")
            throw new GoCardlessApiError(HttpStatusCode.UnprocessableEntity, InvalidState, "mandate_is_inactive");
        return MakePayment(mandateId, input["amount"]!.GetValue<long>(), (string)input["currency"]!,
            (string?)input["description"], input["metadata"]?.DeepClone() as JsonObject ?? new JsonObject());
    });

    // Only a confirmed or paid-out payment is refunded, never past its amount, and only when the
    // caller states the refunded total that this refund makes.
    private string CreateRefund(JsonObject input, string? key) => Idempotent("refunds", key, () =>
    {
        var paymentId = (string?)input["links"]?["payment"] ?? "";
        var payment = Find("payments", paymentId);
        var amount = input["amount"]!.GetValue<long>();
        var refunded = payment["amount_refunded"]!.GetValue<long>();
        if ((string?)payment["status"] is not ("confirmed" or "paid_out"))
            throw new GoCardlessApiError(HttpStatusCode.UnprocessableEntity, InvalidState, "payment_not_refundable");
        if (amount <= 0 || refunded + amount > payment["amount"]!.GetValue<long>())
            throw new GoCardlessApiError(HttpStatusCode.UnprocessableEntity, "validation_failed", "refund_amount_invalid");
        if (input["total_amount_confirmation"]?.GetValue<long>() != refunded + amount)
            throw new GoCardlessApiError(HttpStatusCode.UnprocessableEntity, "validation_failed", "total_amount_confirmation_invalid");
        payment["amount_refunded"] = refunded + amount;
        var id = Make("refunds", "RF", new JsonObject
        {
            ["amount"] = amount,
            ["status"] = "created",
            ["metadata"] = input["metadata"]?.DeepClone() ?? new JsonObject(),
            ["links"] = new JsonObject { ["payment"] = paymentId },
        });
        Record("refunds", "created", "payment", paymentId);
        return id;
    });

    private JsonObject UpdateCustomer(string id, JsonObject input)
    {
        var customer = Find("customers", id);
        var metadata = (JsonObject)customer["metadata"]!;
        foreach (var (name, value) in (input["metadata"] as JsonObject ?? []).ToList())
            metadata[name] = value?.DeepClone();
        return customer;
    }

    // Each resource can be cancelled only from the states GoCardless allows.
    private JsonObject Cancel(string collection, string id)
    {
        var resource = Find(collection, id);
        var from = (string?)resource["status"];
        var allowed = collection switch
        {
            "billing_requests" => from is "pending" or "ready_to_fulfil",
            "payments" => from == "pending_submission",
            "mandates" => from == "active",
            _ => throw new GoCardlessApiError(HttpStatusCode.NotFound, InvalidApiUsage, "path_not_found"),
        };
        if (!allowed)
            throw new GoCardlessApiError(HttpStatusCode.UnprocessableEntity, InvalidState, "cancellation_failed");
        resource["status"] = "cancelled";
        // Cancelling a mandate records no event in this stub, unlike GoCardless, which sends a
        // mandates cancelled event.
        if (collection != "mandates")
            Record(collection, "cancelled", collection == "payments" ? "payment" : "billing_request", id);
        return resource;
    }

    private string MakePayment(string mandate, long amount, string currency, string? description, JsonObject metadata)
    {
        var id = Make("payments", "PM", new JsonObject
        {
            ["amount"] = amount,
            ["amount_refunded"] = 0L,
            ["currency"] = currency,
            ["description"] = description,
            ["status"] = "pending_submission",
            ["metadata"] = metadata,
            ["links"] = new JsonObject { ["mandate"] = mandate },
        });
        Record("payments", "created", "payment", id);
        return id;
    }

    // A create repeated under an Idempotency-Key already used is refused with what the first one made.
    private string Idempotent(string collection, string? key, Func<string> create)
    {
        if (key is not null && _idempotencyKeys.TryGetValue(collection + "\n" + key, out var first))
            throw new GoCardlessApiError(HttpStatusCode.Conflict, InvalidState, "idempotent_creation_conflict", first);
        var id = create();
        if (key is not null)
            _idempotencyKeys[collection + "\n" + key] = id;
        return id;
    }

    private string Make(string collection, string prefix, JsonObject resource)
    {
        var id = NextId(prefix);
        resource.Insert(0, "id", id);
        Items(collection).Add(resource);
        return id;
    }

    private static string NextId(string prefix) => $"{prefix}{Interlocked.Increment(ref s_lastId):D6}";

    private void Record(string resourceType, string action, string link, string id) =>
        _events.Add(new JsonObject
        {
            ["id"] = NextId("EV"),
            ["resource_type"] = resourceType,
            ["action"] = action,
            ["links"] = new JsonObject { [link] = id },
        });

    private List<JsonObject> Items(string collection) =>
        _resources.TryGetValue(collection, out var items) ? items : _resources[collection] = [];

    private JsonObject Find(string collection, string id) =>
        Items(collection).FirstOrDefault(r => (string?)r["id"] == id)
        ?? throw new GoCardlessApiError(HttpStatusCode.NotFound, InvalidApiUsage, ResourceNotFound);

    private string? MandateCustomer(JsonObject payment) =>
        (string?)Items("mandates").FirstOrDefault(m => (string?)m["id"] == (string?)payment["links"]!["mandate"])?["links"]!["customer"];

    // One page in creation order: `after` names the last item of the page before, and the page
    // names its own last item while more remain.
    private JsonObject Page(string collection, Func<JsonObject, bool> filter,
        System.Collections.Specialized.NameValueCollection query)
    {
        var limit = int.TryParse(query["limit"], out var asked) ? Math.Clamp(asked, 1, MaxLimit) : DefaultLimit;
        var items = Items(collection).Where(filter).ToList();
        if (query["after"] is { } after)
            items = items.SkipWhile(r => (string?)r["id"] != after).Skip(1).ToList();
        var page = items.Take(limit).ToList();
        return new JsonObject
        {
            [collection] = new JsonArray(page.Select(r => (JsonNode)r.DeepClone()).ToArray()),
            ["meta"] = new JsonObject
            {
                ["cursors"] = new JsonObject
                {
                    ["before"] = null,
                    ["after"] = items.Count > limit ? (string?)page[^1]["id"] : null,
                },
                ["limit"] = limit,
            },
        };
    }

    private static JsonObject Input(string? body, string collection)
    {
        try
        {
            if (body is not null && JsonNode.Parse(body)?[collection] is JsonObject input)
                return (JsonObject)input.DeepClone();
        }
        catch (JsonException)
        {
        }
        throw new GoCardlessApiError(HttpStatusCode.BadRequest, InvalidApiUsage, "invalid_document_structure");
    }

    private static JsonObject One(string collection, JsonObject resource) =>
        new() { [collection] = resource.DeepClone() };

    private (HttpStatusCode, JsonObject) Created(string collection, string id) =>
        (HttpStatusCode.Created, One(collection, Find(collection, id)));

    private static (HttpStatusCode, JsonObject) Ok(JsonObject body) => (HttpStatusCode.OK, body);
}
