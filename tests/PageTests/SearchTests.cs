/*
 * Tests run the stone search the way the page's client script does: each one opens the page
 * through a PageClient, calls Search with a SearchArgs and reads the rows of the JSON answer. The
 * Search helper also opens the page and checks that no error came back, so the tests read only the
 * answer's rows. A test that needs earlier page steps, such as a compare postback, passes its own
 * PageClient. Ids keeps the rows in the order they were answered, so every id-list assertion
 * checks ordering as well as membership.
 */
using System.Text.Json;

namespace PageTests;

/// <summary>fnDiamondSearch through the Ajax proxy's handler, as the page's client script calls it.
/// Stones (tests/data.sql): 101 store 1's own; 102 and 104 of supplier 10; 103 and 105 of supplier 11.</summary>
public class SearchTests
{
    /// <summary>
    /// The page is opened with the DealerID from the args, plus a fixed ring, size and shape. A
    /// page passed in keeps the steps a test already made on it, and it is still opened again here.
    /// </summary>
    static async Task<JsonElement> Search(SearchArgs args, PageClient? page = null)
    {
        page ??= new PageClient();
        await page.Open("DealerID=" + args.DealerID + "&RingID=500&Size1=1&Shape=Round");
        var answer = await page.Search(args);
        // Every caller gets only successful answers; the refusal test calls page.Search directly
        // so it can read the error.
        Assert.Equal(JsonValueKind.Null, answer.GetProperty("error").ValueKind);
        return answer;
    }

    /// <summary>
    /// Rows reads value.Rows, so an answer whose value is null cannot be read through these
    /// helpers.
    /// </summary>
    static JsonElement[] Rows(JsonElement answer) => answer.GetProperty("value").GetProperty("Rows").EnumerateArray().ToArray();

    static string Ids(JsonElement answer) => string.Join(",", Rows(answer).Select(r => r.GetProperty("intDiamondId").GetString()));

    /// <summary>
    /// Single fails the test if the id is missing from the rows or appears in more than one of
    /// them.
    /// </summary>
    static JsonElement Row(JsonElement answer, string id) => Rows(answer).Single(r => r.GetProperty("intDiamondId").GetString() == id);

    [Fact]
    public async Task SearchAnswersOnePageOfTheMatchingStonesInOrder()
    {
        // Over the full order 101,105,103,102,104, RecordNo 1 with two records answers 105,103.
        // RecordNo therefore skips that many stones.
        var answer = await Search(new SearchArgs { RecordNo = 1, NoOfRecords = 2 });

        // store 1's own stone first, then by marked-up price: 101, 105, 103, 102, 104
        Assert.Equal("105,103", Ids(answer));
        var row = Rows(answer)[0];
        // The total counts all five matches, not just the two rows on this page.
        Assert.Equal("5", row.GetProperty("intTotalRecords").GetString());
        Assert.Equal("Info/Contact", row.GetProperty("DetailLinkText").GetString());
        Assert.Equal("DiamondLinkDetail.aspx", row.GetProperty("DetailLinkURL").GetString());
        // With no DealerID set, the row links back to dealer 1.
        Assert.Equal("?DealerLink=1&DID=105", row.GetProperty("QueryStringValues").GetString());
        Assert.Equal("0", row.GetProperty("isCompared").GetString());
    }

    [Theory]
    [InlineData("1", "102", "3300")] // price: 3,000 in the band from 2,000, 10%
    [InlineData("2", "104", "5200")] // size: 1.20 ct in the band from 1 ct, 30%
    [InlineData("3", "105", "600")]  // custom: supplier 11, 100%
    public async Task EachMarkupMethodPricesTheStone(string dealer, string id, string price)
    {
        // The dealer chooses the markup method. Size: 104 at 5,200 is a base of 4,000 times 1.3.
        // Custom: 105 at 600 is 300 plus 100%, matching its stonecost of 300 below.
        var answer = await Search(new SearchArgs { DealerID = dealer });

        Assert.Equal(price, Row(answer, id).GetProperty("fltPrice").GetString());
    }

    [Theory]
    [InlineData("2", "105,104")]     // GIA|AGS|-IGI, suppliers 2, 10 and 11
    [InlineData("3", "105,103,104")] // -IGI, suppliers 10 and 11
    public async Task TheStoresCertOverrideNarrowsTheSearch(string dealer, string ids)
    {
        Assert.Equal(ids, Ids(await Search(new SearchArgs { DealerID = dealer })));
    }

    [Fact]
    public async Task TheCutGradeRangeDropsRoundStonesOutsideItAndKeepsOtherShapes()
    {
        // The cut-grade range applies to round stones only.
        var answer = await Search(new SearchArgs { CutGradeMin = 1, CutGradeMax = 2 });

        Assert.Equal("101,105,103,104", Ids(answer)); // 102, round and Good, drops; 103, princess and Fair, stays
    }

    [Fact]
    public async Task TheFluorescenceRangeAnswersEachMatchingStoneOnce()
    {
        var answer = await Search(new SearchArgs { FluMin = 1, FluMax = 1 });

        Assert.Equal("101,105", Ids(answer));
        // A total of 2 shows that a stone matching the range is counted once, not once per
        // matching row.
        Assert.Equal("2", Rows(answer)[0].GetProperty("intTotalRecords").GetString());
    }

    [Fact]
    public async Task PolishAndSymmetryCodesAreShownAsNames()
    {
        var answer = await Search(new SearchArgs());

        Assert.Equal("Excellent", Row(answer, "101").GetProperty("txtPolish").GetString());
        Assert.Equal("Very Good", Row(answer, "101").GetProperty("txtSymmetry").GetString());
        Assert.Equal("Good", Row(answer, "102").GetProperty("txtSymmetry").GetString());
    }

    [Fact]
    public async Task TheStoresOwnDetailPageGetsTheStoneInItsQueryString()
    {
        // Dealer 2 sends the stone to its own detail page, with the stone's fields in the query
        // string.
        var row = Row(await Search(new SearchArgs { DealerID = "2" }), "105");

        Assert.Equal("More", row.GetProperty("DetailLinkText").GetString());
        Assert.Equal("https://store.example/diamond.aspx", row.GetProperty("DetailLinkURL").GetString());
        var query = row.GetProperty("QueryStringValues").GetString();
        Assert.StartsWith("?GFDNO=G105&DealerLink=2&DetailLink=105&stoneinventoryno=105&stonevendor=", query);
        Assert.Contains("&stonecut=Round&stonesize=0.2&stonecolor=F", query);
        Assert.Contains("&stoneprice=360&stonecost=300&stonecertificate=GIA&", query);
        // The company name is URL-encoded, so "Size & Co" arrives as Size+%26+Co.
        Assert.Contains("&dealerstockno=C-105&dealercompany=Size+%26+Co&stonecount=2&stonecomments=pair&offset=0&manuid=11&certlink=cert%2f105", query);
    }

    [Fact]
    public async Task StonesOfAnEarlierCompareAreMarkedCompared()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&RingID=500");
        // The compare postback picks stone 103 on this page. The search then runs on the same
        // page, so 103 comes back marked as compared.
        await page.PostBack(("btnCompare", ""), ("chkCompare", "103"));

        var answer = await Search(new SearchArgs(), page);

        Assert.Equal("1", Row(answer, "103").GetProperty("isCompared").GetString());
        Assert.Equal("0", Row(answer, "101").GetProperty("isCompared").GetString());
    }

    [Fact]
    public async Task TheSkuSearchAnswersThatStoneAlone()
    {
        var answer = await Search(new SearchArgs { IsFromSku = true, SKUNo = "104", ColorMax = 68 });

        Assert.Equal("104", Ids(answer));
        // 4,400 is dealer 1's 10% price markup on 4,000, the same base that gives 5,200 under
        // dealer 2.
        Assert.Equal("4400", Rows(answer)[0].GetProperty("fltPrice").GetString());
    }

    [Theory]
    [InlineData("colour", "101,103")]
    [InlineData("clarity", "103")]
    [InlineData("carat", "101,103")]
    [InlineData("price", "101,105,103")]
    [InlineData("price at its top", "101,105,103,102,104")]
    [InlineData("shape", "103")]
    [InlineData("certificate", "101,105")]
    [InlineData("symmetry", "105,103,104")]
    [InlineData("pairs", "105")]
    [InlineData("price, highest first", "101,104,102,103,105")]
    public async Task TheFiltersAndTheOrderOfTheProcedures(string rule, string ids)
    {
        // Each rule maps to one SearchArgs. The default arm is "price, highest first", which still
        // puts store 1's own 101 first. For "price at its top", IsPriceMax keeps all five stones
        // even though PriceMax is 1,000, so 102 at 3,300 and 104 at 4,400 stay.
        var args = rule switch
        {
            "colour" => new SearchArgs { ColorMin = 68, ColorMax = 69 },
            "clarity" => new SearchArgs { ClarityMax = 4 },
            "carat" => new SearchArgs { CaratMin = 1, CaratMax = 1.15 },
            "price" => new SearchArgs { PriceMin = 400, PriceMax = 2500 },
            "price at its top" => new SearchArgs { PriceMax = 1000, IsPriceMax = true },
            "shape" => new SearchArgs { Shape = "Princess" },
            "certificate" => new SearchArgs { Certificate = "GIA" },
            "symmetry" => new SearchArgs { SymmetryMin = 1, SymmetryMax = 1 },
            "pairs" => new SearchArgs { PairCode = 3 },
            _ => new SearchArgs { OrderBy = "fltPrice DESC" },
        };

        Assert.Equal(ids, Ids(await Search(args)));
    }

    [Fact]
    public async Task AnOrderThatIsNotAResultColumnIsRefused()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&RingID=500");

        // An OrderBy that is not a result column is refused: the answer has a null value and an
        // error message.
        var answer = await page.Search(new SearchArgs { OrderBy = "fltPrice; DELETE FROM Clarity" });

        Assert.Equal(JsonValueKind.Null, answer.GetProperty("value").ValueKind);
        Assert.Contains("not a result column", answer.GetProperty("error").GetString());
    }
}
