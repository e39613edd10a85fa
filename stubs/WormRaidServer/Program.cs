// Stand-in for the WormRaid WORM storage server, which cannot be had here: a small SOAP service
// on HttpListener at 127.0.0.1 that answers the four operations the WormRaid proxy calls.
// A CSC's bytes are kept in the storage folder as <id>, its metadata as <id>.meta, its secret
// as <id>.secret.
//   usage: mono WormRaidServer.exe <port> <storage folder>
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WormRaidServer
{
    internal static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static string _storage;

        private static void Main(string[] args)
        {
            _storage = Directory.CreateDirectory(args[1]).FullName;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("WormRaid listening on http://127.0.0.1:{0}/, storage {1}", args[0], _storage);
            while (true)
                Answer(listener.GetContext());
        }

        /// <summary>
        /// Answers one SOAP request: the operation's response, or a fault with a plain message.
        /// </summary>
        private static void Answer(HttpListenerContext context)
        {
            XElement body;
            try
            {
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                body = new XElement(call.Name + "Response", Perform(call));
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message), new XElement("detail"));
                context.Response.StatusCode = 500;
            }
            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
            byte[] answer = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private static XElement Perform(XElement call)
        {
            XNamespace ns = call.Name.Namespace;
            string operation = call.Name.LocalName;
            string secret = (string)call.Element(ns + "secret");

            if (operation == "CreateCsc")
            {
                byte[] content = Convert.FromBase64String((string)call.Element(ns + "inc").Elements().First());
                DateTime now = DateTime.Now;
                string retention = (string)call.Element(ns + "retention");
                if (String.IsNullOrEmpty(retention))
                    retention = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                string newId = now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "-" + retention + "-"
                    + Sha512Hex(Guid.NewGuid().ToByteArray().Concat(content).ToArray());
                File.WriteAllBytes(Path.Combine(_storage, newId), content);
                File.WriteAllBytes(Path.Combine(_storage, newId + ".meta"), Convert.FromBase64String((string)call.Element(ns + "met").Elements().First()));
                File.WriteAllText(Path.Combine(_storage, newId + ".secret"), secret);
                return new XElement(ns + "CreateCscResult", newId);
            }

            string cscId = (string)call.Element(ns + "cscId") ?? "";
            string path = Path.Combine(_storage, cscId);
            if (!Regex.IsMatch(cscId, "^[0-9]{14}-[0-9]{8}-[0-9a-f]{128}$") || !File.Exists(path))
                throw new Exception("Unknown CSC '" + cscId + "'.");
            if (File.ReadAllText(path + ".secret") != secret)
                throw new Exception("Wrong secret for CSC '" + cscId + "'.");

            switch (operation)
            {
                case "ReadCsc":
                    return new XElement(ns + "ReadCscResult", new XElement(ns + "base64Binary", Convert.ToBase64String(File.ReadAllBytes(path))));
                case "ReadHashCsc":
                    return new XElement(ns + "ReadHashCscResult", new XElement(ns + "string", Sha512Hex(File.ReadAllBytes(path))));
                case "DeleteCsc":
                    DateTime retention = DateTime.ParseExact(cscId.Substring(15, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
                    if (DateTime.Today < retention)
                        throw new Exception("CSC '" + cscId + "' is retained until " + retention.ToString("yyyy-MM-dd") + " and cannot be deleted.");
                    File.Delete(path);
                    File.Delete(path + ".meta");
                    File.Delete(path + ".secret");
                    return null;
            }
            throw new Exception("Unknown operation '" + operation + "'.");
        }

        /// <summary>
        /// The SHA-512 of the bytes as lowercase hex.
        /// </summary>
        private static string Sha512Hex(byte[] bytes)
        {
            using (SHA512 sha512 = SHA512.Create())
                return String.Concat(sha512.ComputeHash(bytes).Select(b => b.ToString("x2")));
        }
    }
}
