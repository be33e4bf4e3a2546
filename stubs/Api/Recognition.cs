// Stands in for the two Azure recognition services the app calls: Document Intelligence (model
// prebuilt-businessCard, as the Azure.AI.FormRecognizer 4.1.0 client calls it: analyze, 202 with
// Operation-Location, then the polled result) and Vision Image Analysis "read" (lines and words). The
// text is read from the posted image with the `tesseract` command (Debian package tesseract-ocr) and the
// business-card fields are assigned by plain patterns (e-mail, phone/fax/mobile, web address, address,
// department, job title, company, name line).
using System.Diagnostics;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GaltaDor.Api
{
    /// <summary>
    /// Answers both recognition routes from one OCR pass. The analyze route recognises the image
    /// before it replies 202 and stores the finished operation JSON under a new id in a
    /// lock-guarded dictionary, which the polling route reads back. The read route returns its
    /// lines grouped by block at once. AssignFields picks the business-card fields, and
    /// BusinessCardResult shapes them into the analyzeResult.
    /// </summary>
    public record OcrWord(string Text, double Confidence, int Left, int Top, int Width, int Height);

    public record OcrLine(int Block, string Text, List<OcrWord> Words, int Left, int Top, int Right, int Bottom)
    {
        public double Confidence => Words.Count == 0 ? 0 : Math.Round(Words.Average(w => w.Confidence), 3);
    }

    public record OcrPage(int Width, int Height, List<OcrLine> Lines);

    public class Recognition
    {
        #region Fields

        readonly Dictionary<string, JsonObject> _results = new();
        readonly object _gate = new();
        static readonly HttpClient Http = new();

        #endregion

        #region Routes

        public static void Map(WebApplication app)
        {
            // Document Intelligence: start an analysis (image bytes, or JSON {"urlSource": ...}).
            app.MapPost("formrecognizer/documentModels/{modelId}:analyze", async (HttpContext c, string modelId, Recognition recognition) =>
            {
                // This stub accepts any non-empty key, whereas the Azure services answer 401 to a
                // key that is not valid for the resource.
                if (string.IsNullOrEmpty(c.Request.Headers["Ocp-Apim-Subscription-Key"]))
                    return Error(401, "401", "Access denied due to missing subscription key.");
                // Only the business-card model is served here, while Document Intelligence also
                // offers other prebuilt models and custom models.
                if (modelId != "prebuilt-businessCard")
                    return Error(404, "NotFound", $"Model '{modelId}' not found.");

                var image = await ReadImageAsync(c.Request, "urlSource");
                var id = Guid.NewGuid().ToString();
                var created = DateTimeOffset.UtcNow;
                JsonObject operation;
                try
                {
                    // The analysis finishes before the 202 is sent, so the first poll already
                    // gives succeeded or failed. The Azure service can report notStarted or
                    // running first, and its client keeps polling until the status changes.
                    var analyzeResult = BusinessCardResult(modelId, await ReadTextAsync(image));
                    operation = new JsonObject { ["status"] = "succeeded", ["createdDateTime"] = created.ToString("o"), ["lastUpdatedDateTime"] = DateTimeOffset.UtcNow.ToString("o"), ["analyzeResult"] = analyzeResult };
                }
                catch (Exception ex)
                {
                    operation = new JsonObject { ["status"] = "failed", ["createdDateTime"] = created.ToString("o"), ["lastUpdatedDateTime"] = DateTimeOffset.UtcNow.ToString("o"), ["error"] = new JsonObject { ["code"] = "InternalServerError", ["message"] = ex.Message } };
                }
                // Results stay in memory for the life of the process here, whereas Azure keeps
                // analyze results for only a limited time.
                lock (recognition._gate) recognition._results[id] = operation;

                var apiVersion = c.Request.Query["api-version"].ToString();
                c.Response.Headers["Operation-Location"] = $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/formrecognizer/documentModels/{modelId}/analyzeResults/{id}?api-version={apiVersion}";
                c.Response.Headers["apim-request-id"] = id;
                return Results.StatusCode(202);
            });

            // Document Intelligence: the polled result.
            app.MapGet("formrecognizer/documentModels/{modelId}/analyzeResults/{id}", (HttpContext c, string id, Recognition recognition) =>
            {
                if (string.IsNullOrEmpty(c.Request.Headers["Ocp-Apim-Subscription-Key"]))
                    return Error(401, "401", "Access denied due to missing subscription key.");
                lock (recognition._gate)
                    return recognition._results.TryGetValue(id, out var operation) ? Results.Json(operation) : Error(404, "NotFound", "Result not found.");
            });

            // Vision Image Analysis 4.0: features=read answers readResult.blocks[].lines[].words[].
            app.MapPost("computervision/imageanalysis:analyze", async (HttpContext c) =>
            {
                if (string.IsNullOrEmpty(c.Request.Headers["Ocp-Apim-Subscription-Key"]))
                    return Error(401, "401", "Access denied due to missing subscription key.");
                var features = c.Request.Query["features"].ToString().Split(',', StringSplitOptions.TrimEntries);
                // Only the read feature is produced here. Other requested features, such as
                // caption or tags, are ignored without error, whereas Azure returns a result for
                // each feature it is asked for.
                if (!features.Contains("read", StringComparer.OrdinalIgnoreCase))
                    return Error(400, "InvalidRequest", "The 'features' parameter must include 'read'.");
                var page = await ReadTextAsync(await ReadImageAsync(c.Request, "url"));
                var blocks = new JsonArray();
                foreach (var block in page.Lines.GroupBy(l => l.Block))
                    blocks.Add(new JsonObject
                    {
                        ["lines"] = new JsonArray(block.Select(l => (JsonNode)new JsonObject
                        {
                            ["text"] = l.Text,
                            ["boundingPolygon"] = Points(l.Left, l.Top, l.Right - l.Left, l.Bottom - l.Top),
                            ["words"] = new JsonArray(l.Words.Select(w => (JsonNode)new JsonObject
                            {
                                ["text"] = w.Text,
                                ["boundingPolygon"] = Points(w.Left, w.Top, w.Width, w.Height),
                                ["confidence"] = w.Confidence,
                            }).ToArray()),
                        }).ToArray()),
                    });
                return Results.Json(new JsonObject
                {
                    ["modelVersion"] = "2023-10-01",
                    ["metadata"] = new JsonObject { ["width"] = page.Width, ["height"] = page.Height },
                    ["readResult"] = new JsonObject { ["blocks"] = blocks },
                });
            });
        }

        static IResult Error(int status, string code, string message) =>
            Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: status);

        /// <summary>The posted image: the body itself, or the file at the URL named in a JSON body.</summary>
        static async Task<byte[]> ReadImageAsync(HttpRequest request, string urlProperty)
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            if (request.ContentType?.StartsWith("application/json", StringComparison.OrdinalIgnoreCase) == true)
            {
                var url = (string)JsonNode.Parse(buffer.ToArray())?[urlProperty];
                return await Http.GetByteArrayAsync(url);
            }
            return buffer.ToArray();
        }

        static JsonArray Points(int left, int top, int width, int height) => new(
            new JsonObject { ["x"] = left, ["y"] = top }, new JsonObject { ["x"] = left + width, ["y"] = top },
            new JsonObject { ["x"] = left + width, ["y"] = top + height }, new JsonObject { ["x"] = left, ["y"] = top + height });

        #endregion

        #region OCR

        /// <summary>Runs `tesseract image stdout tsv` and groups its words into lines (in reading order) and blocks.</summary>
        public static async Task<OcrPage> ReadTextAsync(byte[] image)
        {
            var file = Path.GetTempFileName();
            try
            {
                await File.WriteAllBytesAsync(file, image);
                var start = new ProcessStartInfo("tesseract") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
                foreach (var arg in new[] { file, "stdout", "tsv" }) start.ArgumentList.Add(arg);
                using var process = Process.Start(start);
                var stdout = process.StandardOutput.ReadToEndAsync();
                var stderr = process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("tesseract failed: " + (await stderr).Trim());

                int width = 0, height = 0;
                var lines = new List<OcrLine>();
                var groups = new Dictionary<(int, int, int), List<OcrWord>>();
                foreach (var row in (await stdout).Split('\n').Skip(1))
                {
                    var f = row.TrimEnd('\r').Split('\t');
                    if (f.Length < 12) continue;
                    int I(int i) => int.Parse(f[i], CultureInfo.InvariantCulture);
                    if (I(0) == 1) { width = I(8); height = I(9); }
                    if (I(0) != 5 || f[11].Trim().Length == 0) continue;
                    var key = (I(2), I(3), I(4));
                    if (!groups.TryGetValue(key, out var words))
                        groups[key] = words = new List<OcrWord>();
                    words.Add(new OcrWord(f[11].Trim(), Math.Round(Math.Max(0, double.Parse(f[10], CultureInfo.InvariantCulture)) / 100, 3), I(6), I(7), I(8), I(9)));
                }
                foreach (var (key, words) in groups)
                    lines.Add(new OcrLine(key.Item1, string.Join(" ", words.Select(w => w.Text)), words,
                        words.Min(w => w.Left), words.Min(w => w.Top), words.Max(w => w.Left + w.Width), words.Max(w => w.Top + w.Height)));
                return new OcrPage(width, height, lines);
            }
            finally
            {
                File.Delete(file);
            }
        }

        #endregion

        #region Business card fields

        static readonly Regex EmailPattern = new(@"[A-Za-z0-9._%+-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}");
        static readonly Regex WebPattern = new(@"(?i)\b(?:https?://|www\.)\S+|\b[a-z0-9-]+(?:\.[a-z0-9-]+)*\.(?:com|org|net|io|co|info|biz|dev|app|[a-z]{2})(?:/\S*)?\b");
        static readonly Regex PhonePattern = new(@"(?i)(?:\b(fax|f|mobile|mob|cell|gsm|m|tel|telephone|phone|office|direct|work|t|p|o)\b\.?\s*[:.]?\s*)?(\+?\(?\d[\d\s().\-/]{5,}\d)");
        static readonly Regex AddressPattern = new(@"(?i)\b(street|st|road|rd|avenue|ave|boulevard|blvd|lane|ln|drive|dr|way|place|square|floor|level|tower|suite|building|bldg|p\.?\s?o\.?\s?box|box|route|highway)\b");
        static readonly Regex DepartmentPattern = new(@"(?i)\b(department|dept|division)\b");
        static readonly Regex JobPattern = new(@"(?i)\b(manager|director|engineer|developer|officer|ceo|cto|cfo|coo|president|consultant|designer|analyst|head|lead|founder|specialist|assistant|architect|administrator|coordinator|executive|chief|vp|accountant|advisor|adviser|representative|agent|supervisor|technician|scientist|professor|lawyer|attorney|owner|secretary|intern|programmer)\b");
        static readonly Regex CompanyPattern = new(@"(?i)\b(ltd|limited|llc|inc|corp|corporation|co|company|gmbh|plc|sa|sarl|ag|bv|group|holdings|technologies|solutions|bank|associates|partners|studio|labs?|industries|enterprises|systems|consulting|agency|services)\b\.?");
        static readonly Regex NamePattern = new(@"^\p{Lu}[\p{L}'’.-]*(\s+\p{Lu}[\p{L}'’.-]*){1,3}$");

        /// <summary>
        /// Assigns each OCR line to at most one business-card field, in this order: e-mail, web address,
        /// phone numbers (fax, mobile, work by their label; unlabelled ones are work phones), address
        /// (street words; the next line of city/postal code joins it), department, job title, company
        /// (legal or trade suffixes), and the first remaining line of two to four capitalised words is the
        /// name. Without a suffix, the first remaining line after the name is the job title and the next
        /// one the company.
        /// </summary>
        public static Dictionary<string, List<(string Value, OcrLine Line)>> AssignFields(List<OcrLine> lines)
        {
            var fields = new Dictionary<string, List<(string, OcrLine)>>();
            void Add(string field, string value, OcrLine line)
            {
                if (!fields.TryGetValue(field, out var list)) fields[field] = list = new();
                list.Add((value.Trim().TrimEnd(',', ';'), line));
            }

            var rest = new List<OcrLine>();
            OcrLine previousAddress = null;
            foreach (var line in lines)
            {
                var text = line.Text;
                var email = EmailPattern.Match(text);
                if (email.Success) { Add("Emails", email.Value, line); previousAddress = null; continue; }

                var web = WebPattern.Match(text);
                if (web.Success && !text.Contains('@') && Regex.Matches(text, @"\d").Count < 7) { Add("Websites", web.Value, line); previousAddress = null; continue; }

                var phones = PhonePattern.Matches(text).Where(m => m.Groups[2].Value.Count(char.IsDigit) >= 7).ToList();
                if (phones.Count > 0 && !AddressPattern.IsMatch(text))
                {
                    string lastLabel = "";
                    foreach (var m in phones)
                    {
                        var label = m.Groups[1].Success ? m.Groups[1].Value.ToLowerInvariant() : lastLabel;
                        if (label.Length == 0 && text.ToLowerInvariant().Contains("fax")) label = "fax";
                        lastLabel = label;
                        var field = label switch
                        {
                            "fax" or "f" => "Faxes",
                            "mobile" or "mob" or "cell" or "gsm" or "m" => "MobilePhones",
                            _ => "WorkPhones",
                        };
                        Add(field, m.Groups[2].Value, line);
                    }
                    previousAddress = null;
                    continue;
                }

                if (AddressPattern.IsMatch(text) && text.Any(char.IsDigit) || previousAddress != null && Regex.IsMatch(text, @"^[\p{L}\s.'-]+,?\s*[\p{L}\s.'-]*\d{3,}|^\d{3,}\s+\p{L}|^[\p{L}\s.'-]+,\s*[\p{L}\s.'-]+$"))
                {
                    if (previousAddress != null)
                    {
                        var list = fields["Addresses"];
                        var (value, first) = list[^1];
                        list[^1] = (value + ", " + text.Trim().TrimEnd(','), first);
                    }
                    else
                        Add("Addresses", text, line);
                    previousAddress = line;
                    continue;
                }
                previousAddress = null;

                if (DepartmentPattern.IsMatch(text)) { Add("Departments", text, line); continue; }
                rest.Add(line);
            }

            var leftover = new List<OcrLine>();
            foreach (var line in rest)
            {
                if (JobPattern.IsMatch(line.Text)) Add("JobTitles", line.Text, line);
                else if (CompanyPattern.IsMatch(line.Text)) Add("CompanyNames", line.Text, line);
                else if (line.Text.Count(char.IsLetter) >= 2) leftover.Add(line);
            }

            // The name: the first candidate in mixed case, else the first in capitals (often the company).
            var candidates = leftover.Where(l => NamePattern.IsMatch(l.Text.Trim())).ToList();
            var name = candidates.FirstOrDefault(l => l.Text.Any(char.IsLower)) ?? candidates.FirstOrDefault();
            if (name != null)
            {
                leftover.Remove(name);
                // ContactNames holds two entries of the same line: the first name, then the last name(s).
                var words = name.Text.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                fields["ContactNames"] = new() { (words[0], name), (string.Join(" ", words.Skip(1)), name) };
            }
            var after = leftover.Where(l => name == null || lines.IndexOf(l) > lines.IndexOf(name)).ToList();
            if (!fields.ContainsKey("JobTitles") && after.Count > 0) { Add("JobTitles", after[0].Text, after[0]); leftover.Remove(after[0]); }
            if (!fields.ContainsKey("CompanyNames") && leftover.Count > 0) Add("CompanyNames", leftover[0].Text, leftover[0]);
            return fields;
        }

        /// <summary>The analyzeResult of the service (api-version 2023-07-31) for a business card.</summary>
        static JsonObject BusinessCardResult(string modelId, OcrPage page)
        {
            var content = string.Join("\n", page.Lines.Select(l => l.Text));
            var offsets = new Dictionary<OcrLine, int>();
            int offset = 0;
            foreach (var line in page.Lines) { offsets[line] = offset; offset += line.Text.Length + 1; }

            JsonArray Polygon(int left, int top, int right, int bottom) => new(left, top, right, top, right, bottom, left, bottom);
            JsonObject Field(string type, string valueKey, JsonNode value, string text, OcrLine line)
            {
                var at = Math.Max(0, line.Text.IndexOf(text, StringComparison.Ordinal));
                var field = new JsonObject { ["type"] = type };
                if (valueKey != null) field[valueKey] = value;
                field["content"] = text;
                field["boundingRegions"] = new JsonArray(new JsonObject { ["pageNumber"] = 1, ["polygon"] = Polygon(line.Left, line.Top, line.Right, line.Bottom) });
                field["spans"] = new JsonArray(new JsonObject { ["offset"] = offsets[line] + at, ["length"] = text.Length });
                field["confidence"] = line.Confidence;
                return field;
            }

            var fields = new JsonObject();
            // An address is returned only as its whole joined text in streetAddress, whereas Azure
            // splits an address into parts such as house number, road, city and postal code.
            foreach (var (name, values) in AssignFields(page.Lines))
            {
                var items = new JsonArray();
                if (name == "ContactNames")
                {
                    var line = values[0].Line;
                    var whole = Field("object", "valueObject", new JsonObject(), line.Text.Trim(), line);
                    whole["valueObject"]["FirstName"] = Field("string", "valueString", values[0].Value, values[0].Value, line);
                    if (values[1].Value.Length > 0)
                        whole["valueObject"]["LastName"] = Field("string", "valueString", values[1].Value, values[1].Value, line);
                    items.Add(whole);
                }
                else
                    foreach (var (value, line) in values)
                        items.Add(name switch
                        {
                            "MobilePhones" or "WorkPhones" or "Faxes" => Field("phoneNumber", "valuePhoneNumber", (value.TrimStart().StartsWith('+') ? "+" : "") + new string(value.Where(char.IsDigit).ToArray()), value, line),
                            "Addresses" => Field("address", "valueAddress", new JsonObject { ["streetAddress"] = value }, value, line),
                            _ => Field("string", "valueString", value, value, line),
                        });
                fields[name] = new JsonObject { ["type"] = "array", ["valueArray"] = items };
            }

            // The page angle is always 0 here, whereas Azure reports the measured rotation of the
            // text on the page.
            var all = page.Lines;
            return new JsonObject
            {
                ["apiVersion"] = "2023-07-31",
                ["modelId"] = modelId,
                ["stringIndexType"] = "utf16CodeUnit",
                ["content"] = content,
                ["pages"] = new JsonArray(new JsonObject
                {
                    ["pageNumber"] = 1,
                    ["angle"] = 0,
                    ["width"] = page.Width,
                    ["height"] = page.Height,
                    ["unit"] = "pixel",
                    ["words"] = new JsonArray(all.SelectMany(l =>
                    {
                        int at = offsets[l];
                        return l.Words.Select(w =>
                        {
                            int start = content.IndexOf(w.Text, at, StringComparison.Ordinal);
                            at = start + w.Text.Length;
                            return (JsonNode)new JsonObject { ["content"] = w.Text, ["polygon"] = Polygon(w.Left, w.Top, w.Left + w.Width, w.Top + w.Height), ["confidence"] = w.Confidence, ["span"] = new JsonObject { ["offset"] = start, ["length"] = w.Text.Length } };
                        }).ToList();
                    }).ToArray()),
                    ["selectionMarks"] = new JsonArray(),
                    ["lines"] = new JsonArray(all.Select(l => (JsonNode)new JsonObject { ["content"] = l.Text, ["polygon"] = Polygon(l.Left, l.Top, l.Right, l.Bottom), ["spans"] = new JsonArray(new JsonObject { ["offset"] = offsets[l], ["length"] = l.Text.Length }) }).ToArray()),
                    ["spans"] = new JsonArray(new JsonObject { ["offset"] = 0, ["length"] = content.Length }),
                }),
                ["paragraphs"] = new JsonArray(),
                ["tables"] = new JsonArray(),
                ["keyValuePairs"] = new JsonArray(),
                ["styles"] = new JsonArray(),
                ["languages"] = new JsonArray(),
                // A picture in which no business-card field was found holds no document.
                ["documents"] = fields.Count == 0 ? new JsonArray() : new JsonArray(new JsonObject
                {
                    ["docType"] = "businessCard",
                    ["boundingRegions"] = new JsonArray(new JsonObject { ["pageNumber"] = 1, ["polygon"] = Polygon(0, 0, page.Width, page.Height) }),
                    ["spans"] = new JsonArray(new JsonObject { ["offset"] = 0, ["length"] = content.Length }),
                    ["fields"] = fields,
                    ["confidence"] = all.Count == 0 ? 0 : Math.Round(all.Average(l => l.Confidence), 3),
                }),
            };
        }

        #endregion
    }
}
