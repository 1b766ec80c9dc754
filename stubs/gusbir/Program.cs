// Stand-in for the public company registry (GUS BIR), which can't be had here. It answers the SOAP 1.1
// calls of the project's client (ServiceReference1) on 127.0.0.1: Zaloguj gives a session, DaneSzukaj
// finds a company by NIP for the session named in the "sid" header, DanePobierzPelnyRaport gives a
// report by REGON and report name, Wyloguj ends the session. The companies come from firmy.xml.
// Usage: gusbir --port N
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Xml.Linq;

int port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 14340;
XNamespace bir = "http://CIS/BIR/PUBL/2014/07";
XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
var firmy = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "firmy.xml")).Root.Elements("firma").ToList();
var sesje = new ConcurrentDictionary<string, bool>();
var http = new HttpListener();
http.Prefixes.Add($"http://127.0.0.1:{port}/");
http.Start();
Console.WriteLine("gusbir stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var ctx = http.GetContext();
    string odp;
    int status = 200;
    try
    {
        var body = XDocument.Load(ctx.Request.InputStream).Root.Element(soap + "Body").Elements().First();
        string Arg(string n) => body.Descendants().FirstOrDefault(e => e.Name.LocalName == n)?.Value ?? "";
        bool sesja = sesje.ContainsKey(ctx.Request.Headers["sid"] ?? "");
        string wynik = body.Name.LocalName switch
        {
            "Zaloguj" => Arg("pKluczUzytkownika") == "" ? "" : Nowa(),
            "Wyloguj" => sesje.TryRemove(Arg("pIdentyfikatorSesji"), out _) ? "true" : "false",
            "DaneSzukaj" => !sesja ? "" : Xml(firmy.Where(f => f.Element("dane").Element("Nip").Value == Arg("Nip")).Select(f => f.Element("dane"))),
            "DanePobierzPelnyRaport" => !sesja ? "" : Xml(firmy.Where(f => f.Element("dane").Element("Regon").Value == Arg("pRegon"))
                .SelectMany(f => f.Elements("raport")).Where(r => (string)r.Attribute("nazwa") == Arg("pNazwaRaportu"))
                .Select(r => new XElement("dane", r.Elements()))),
            var inna => throw new InvalidOperationException("no operation " + inna)
        };
        var n = body.Name.LocalName;
        odp = new XElement(soap + "Envelope", new XElement(soap + "Body",
            new XElement(bir + (n + "Response"), new XElement(bir + (n + "Result"), wynik)))).ToString(SaveOptions.DisableFormatting);
    }
    catch (Exception e)
    {
        status = 500;
        odp = new XElement(soap + "Envelope", new XElement(soap + "Body", new XElement(soap + "Fault",
            new XElement("faultcode", "s:Client"), new XElement("faultstring", e.Message)))).ToString(SaveOptions.DisableFormatting);
    }
    var bytes = Encoding.UTF8.GetBytes(odp);
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "text/xml; charset=utf-8";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}

string Nowa() { var sid = Guid.NewGuid().ToString("N").Substring(0, 20); sesje[sid] = true; return sid; }

static string Xml(IEnumerable<XElement> dane)
{
    var lista = dane.Select(d => new XElement("dane", d.Elements())).ToList();
    return lista.Count == 0 ? "" : new XElement("root", lista).ToString(SaveOptions.DisableFormatting);
}
