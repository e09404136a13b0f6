/*
 * Shapes the card authorization call: the request's JsonIgnore members carry the service type and
 * command used for routing and the masked log filled in after sending, so only its other
 * properties go into the camel-cased JSON; the response is a plain settable class the library
 * fills from the reply.
 */
using jp.norvazo.tercerog.mdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Example
{
    /// <summary>A card authorization request, as the merchant's application sends it.</summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CardAuthorizeRequestDto : IRequestDto
    {
        [JsonIgnore] public string ServiceType => "card";
        [JsonIgnore] public string ServiceCommand => "Authorize";
        [JsonIgnore] public string MaskedLog { get; set; }
        public string OrderId { get; set; }
        public string Amount { get; set; }
        public string CardNumber { get; set; }
    }

    /// <summary>The response to <see cref="CardAuthorizeRequestDto"/>.</summary>
    public class CardAuthorizeResponseDto : IResponseDto
    {
        public string ServiceType { get; set; }
        public string Mstatus { get; set; }
        public string VResultCode { get; set; }
        public string MerrMsg { get; set; }
        public string OrderId { get; set; }
        public string ServiceCommand { get; set; }
        public string ResultXml { get; set; }
    }
}
