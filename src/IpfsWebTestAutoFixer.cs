/*
 * Rewrites a recorded web test's XML so form postbacks reuse values captured while the test runs.
 * The first request whose URL ends with InvocationPath gets extraction rules for three variables.
 * Each later request with a string body has its base64, UTF-16, semicolon-separated body patched
 * with placeholders at fields 2, 3 and 24, and gets a Canary rule. The result is saved to the
 * second path.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace InfoPathExtractionRules
{
    public class IpfsWebTestAutoFixer
    {
        public string InvocationPath { get; set; } = "/_layouts/FormServer.aspx";

        public void fix(string webtest, string fixedWebtest)
        {
            var doc = XDocument.Load(webtest);
            var ns = doc.Root.Name.Namespace;
            // Only the first matching request counts as the invocation, and requests before it
            // stay unchanged.
            var invoked = false;
            foreach (var request in doc.Descendants(ns + "Request").ToList())
            {
                var url = request.Attribute("Url").Value;
                var body = request.Element(ns + "StringHttpBody");
                if (!invoked && url.EndsWith(InvocationPath, StringComparison.OrdinalIgnoreCase))
                {
                    invoked = true;
                    AddRules(request, "EditingSessionId", "SolutionId", "Canary");
                    Trace.WriteLine("Invocation: " + url);
                }
                else if (invoked && body != null)
                {
                    string[] fields;
                    // Bodies that are not valid base64 are skipped unchanged.
                    try { fields = Encoding.Unicode.GetString(Convert.FromBase64String(body.Value)).Split(';'); }
                    catch (FormatException) { continue; }
                    // Index 24 must exist, so shorter bodies are left alone.
                    if (fields.Length < 25) continue;
                    fields[2] = "{{EditingSessionId}}";
                    fields[3] = "{{SolutionId}}";
                    fields[24] = "{{Canary}}";
                    body.Value = Convert.ToBase64String(Encoding.Unicode.GetBytes(String.Join(";", fields)));
                    AddRules(request, "Canary");
                    Trace.WriteLine("Postback: " + url);
                }
            }
            doc.Save(fixedWebtest);
        }

        /// <summary>
        /// Appends one rule per name and creates ExtractionRules if it is missing, with no
        /// deduplication. For example, "Canary" yields the class
        /// InfoPathExtractionRules.ExtractCanary.
        /// </summary>
        private static void AddRules(XElement request, params string[] names)
        {
            var ns = request.Name.Namespace;
            var rules = request.Element(ns + "ExtractionRules");
            if (rules == null)
            {
                rules = new XElement(ns + "ExtractionRules");
                request.Add(rules);
            }
            rules.Add(names.Select(name => new XElement(ns + "ExtractionRule",
                new XAttribute("Classname", "InfoPathExtractionRules.Extract" + name + ", InfoPathExtractionRules"),
                new XAttribute("VariableName", name))));
        }
    }
}
