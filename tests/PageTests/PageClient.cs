/*
 * Plays a browser against SelectDiamondForRing.aspx, keeping cookies across calls and holding the
 * last response and its HTML. PostBack rebuilds the form from the hidden inputs of that HTML and
 * posts to the last opened address, and Search reads the Ajax proxy's address from the same HTML,
 * so Open must come first. Redirects are not followed, so tests can read a 302 and its Location.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PageTests;

/// <summary>A browser's side of the page: GETs, postbacks with the page's hidden fields, and the Ajax proxy's calls.</summary>
public sealed class PageClient
{
    /// <summary>
    /// BASE_URL lets the tests target another server; without it they use port 8080 on the local
    /// host.
    /// </summary>
    static readonly Uri Base = new(Environment.GetEnvironmentVariable("BASE_URL") ?? "http://127.0.0.1:8080/");

    public readonly CookieContainer Cookies = new();
    readonly HttpClient http;
    string url = "";

    public PageClient()
    {
        // With redirects left unfollowed, Response keeps the page's own 302 instead of the page it
        // points to.
        http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
        {
            BaseAddress = Base,
            Timeout = TimeSpan.FromMinutes(2),
        };
    }

    public string Html { get; private set; } = "";
    public HttpResponseMessage Response { get; private set; } = null!;

    public async Task Open(string query)
    {
        // Kept so that PostBack posts to the same address, query included, as a browser would.
        url = "SelectDiamondForRing.aspx?" + query;
        await Keep(await http.GetAsync(url));
    }

    /// <summary>Posts the form back as a browser does: its hidden fields, then the given ones (a button's among them).</summary>
    public async Task PostBack(params (string Name, string Value)[] fields)
    {
        var form = new List<KeyValuePair<string, string>>();
        // Only double-quoted attributes with word names are read. A hidden field that also appears
        // in fields is skipped, so the given value is the one posted; a hidden input without a
        // name attribute throws here.
        foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
        {
            var attributes = Regex.Matches(input.Value, "(\\w+)=\"([^\"]*)\"").ToDictionary(a => a.Groups[1].Value, a => WebUtility.HtmlDecode(a.Groups[2].Value));
            if (attributes.GetValueOrDefault("type") == "hidden" && !fields.Any(f => f.Name == attributes["name"]))
            {
                form.Add(new(attributes["name"], attributes.GetValueOrDefault("value") ?? ""));
            }
        }
        form.AddRange(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)));
        await Keep(await http.PostAsync(url, new FormUrlEncodedContent(form)));
    }

    /// <summary>
    /// An image button posts the click's coordinates as name.x and name.y; the server only looks
    /// for their presence, so any numbers will do.
    /// </summary>
    public static (string, string)[] ImageButton(string name) => new[] { (name + ".x", "7"), (name + ".y", "5") };

    /// <summary>Calls fnDiamondSearch as the page's client script does: the proxy's address from the page, the arguments as JSON.</summary>
    public async Task<JsonElement> Search(SearchArgs args)
    {
        // Matches the proxy line RegisterTypeForAjax writes; the assert fails when the page has
        // not registered fnDiamondSearch.
        var address = Regex.Match(Html, "fnDiamondSearch: function \\([^)]*\\) \\{ AjaxStandIn.call\\('([^']+)'").Groups[1].Value;
        Assert.NotEqual("", address);
        // The body is the JSON array in fnDiamondSearch's order, which the handler needs because
        // it maps arguments by position and rejects a count that differs.
        var response = await http.PostAsync(address, new StringContent(JsonSerializer.Serialize(args.ToArray()), Encoding.UTF8, "application/json"));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    async Task Keep(HttpResponseMessage response)
    {
        Response = response;
        Html = await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Gives the text between the tag with that id and the next '&lt;', HTML-decoded; an id that is
    /// missing gives "".
    /// </summary>
    public string Text(string id) => WebUtility.HtmlDecode(Regex.Match(Html, "id=\"" + id + "\"[^>]*>([^<]*)<").Groups[1].Value);

    /// <summary>
    /// Singleline lets the select span lines, and the lazy .*? stops at its own closing tag rather
    /// than a later one.
    /// </summary>
    public string[] Options(string select) =>
        Regex.Matches(Regex.Match(Html, "<select name=\"" + select + "\".*?</select>", RegexOptions.Singleline).Value, "<option[^>]*>([^<]*)</option>")
            .Select(m => m.Groups[1].Value).ToArray();
}

/// <summary>fnDiamondSearch's arguments, in its order, with what a first search of the page sends.</summary>
public sealed record SearchArgs
{
    public string Shape { get; init; } = "";
    public int ColorMin { get; init; } = 68;
    public int ColorMax { get; init; } = 76;
    public int ClarityMin { get; init; } = 1;
    public int ClarityMax { get; init; } = 12;
    public double CaratMin { get; init; }
    public double CaratMax { get; init; } = 10;
    public double PriceMin { get; init; }
    public double PriceMax { get; init; } = 100000;
    public string OrderBy { get; init; } = "fltPrice";
    public int RecordNo { get; init; }
    public int NoOfRecords { get; init; } = 20;
    public string DealerID { get; init; } = "1";
    public string Certificate { get; init; } = "%";
    public int CutGradeMin { get; init; } = 1;
    public int CutGradeMax { get; init; } = 4;
    public int SymmetryMin { get; init; } = 1;
    public int SymmetryMax { get; init; } = 4;
    public int PolishMin { get; init; } = 1;
    public int PolishMax { get; init; } = 4;
    public int FluMin { get; init; } = 1;
    public int FluMax { get; init; } = 5;
    public int PairCode { get; init; }
    public string SKUNo { get; init; } = "";
    public bool IsFromSku { get; init; }
    public bool IsPriceMax { get; init; }

    /// <summary>
    /// Thirty-one values: the fixed 0 in thirteenth place and the 0, 100, 0, 100 in the
    /// twenty-second to twenty-fifth places fill parameters this record does not expose.
    /// </summary>
    public object[] ToArray() => new object[]
    {
        Shape, ColorMin, ColorMax, ClarityMin, ClarityMax, CaratMin, CaratMax, PriceMin, PriceMax, OrderBy, RecordNo, NoOfRecords, 0,
        DealerID, Certificate, CutGradeMin, CutGradeMax, SymmetryMin, SymmetryMax, PolishMin, PolishMax, 0, 100, 0, 100,
        FluMin, FluMax, PairCode, SKUNo, IsFromSku, IsPriceMax,
    };
}
