// Stand-in for the plant's process-data server and its cloud relay: starts ApiServerHost on the
// --urls it is given (default https://localhost:44155) and logs the certificate it made.
using ApiServer;

var app = ApiServerHost.Build(args);
app.Lifetime.ApplicationStarted.Register(() =>
{
    var certificate = ApiServerHost.GetCertificate(app);
    Console.WriteLine($"ApiServer listening on {string.Join(", ", app.Urls)}");
    Console.WriteLine($"Certificate thumbprint (SHA-1): {certificate.Thumbprint}");
});
app.Run();
