// A merchant's application in short: sends one card authorization and prints the response.
// Usage: dotnet run --project example -- <mdk.ini> <orderId> <amount> <cardNumber>
using Example;
using jp.norvazo.tercerog.mdk;
using Microsoft.Extensions.Logging;

using (var loggerFactory = LoggerFactory.Create(logging => logging.AddConsole()))
{
    var logger = loggerFactory.CreateLogger("tgMdk");
    var config = new MerchantConfig(logger, new FileInfo(args[0]));
    var request = new CardAuthorizeRequestDto { OrderId = args[1], Amount = args[2], CardNumber = args[3] };

    var response = new Transaction(logger, config).Execute<CardAuthorizeResponseDto>(request);

    Console.WriteLine("Mstatus:        " + response.Mstatus);
    Console.WriteLine("VResultCode:    " + response.VResultCode);
    Console.WriteLine("MerrMsg:        " + response.MerrMsg);
    Console.WriteLine("OrderId:        " + response.OrderId);
    Console.WriteLine("ServiceType:    " + response.ServiceType);
    Console.WriteLine("ServiceCommand: " + response.ServiceCommand);
    Console.WriteLine("ResultXml:      " + response.ResultXml);
    Console.WriteLine("MaskedLog:      " + request.MaskedLog);
}
