// Stand-in for the payment gateway, which cannot be reached from here. It is not the gateway: it only checks
// what the library signs (merchantCcid and authHash) against the merchant's settings in the ini file given as
// --ini, and answers {"result": {...}} with "success" or "failure". Start it with --urls on 127.0.0.1.
using System.Net;
using jp.norvazo.tercerog.mdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var app = WebApplication.Create(args);
var config = new MerchantConfig(app.Logger, new FileInfo(app.Configuration["ini"]));
var ccId = config.GetValue(MerchantConfig.MerchantCcId);

app.MapPost("/{**path}", async (HttpRequest request, string path) =>
{
    var body = WebUtility.UrlDecode(await new StreamReader(request.Body).ReadToEndAsync());
    var json = JsonConvert.DeserializeObject<JObject>(body);
    var sentParams = (JObject)json["params"];
    var authHash = HashUtils.GetInstance.GetDigest(ccId, JsonConvert.SerializeObject(sentParams), config.GetValue(MerchantConfig.MerchantSecretKey));
    var segments = path.Split('/');

    JObject result;
    if ((string)sentParams["merchantCcid"] != ccId)
    {
        result = new JObject { { "mstatus", "failure" }, { "vResultCode", "GW01000000000000" }, { "merrMsg", "merchantCcid does not match" } };
    }
    else if ((string)json["authHash"] != authHash)
    {
        result = new JObject { { "mstatus", "failure" }, { "vResultCode", "GW02000000000000" }, { "merrMsg", "authHash does not match" } };
    }
    else
    {
        result = new JObject
        {
            { "mstatus", "success" }, { "orderId", sentParams["orderId"] }, { "cardNumber", sentParams["cardNumber"] },
            { "serviceCommand", segments[^2] }, { "serviceType", segments[^1] },
        };
    }
    Console.WriteLine("/" + path + " " + result["mstatus"] + " " + result["merrMsg"]);
    return Results.Text(JsonConvert.SerializeObject(new JObject { { "result", result } }), "application/json");
});

app.Run();
