/*
 * Opens the ring builder's diamond page through a fresh PageClient per test, so no cookies or
 * session carry over, then checks labels, lists, script variables and the redirects its buttons
 * cause. Each case depends on the stores, setting and stones of the test data, and
 * AssertCenterStone103 holds the checks shared by the two ways of choosing stone 103.
 */
namespace PageTests;

/// <summary>The page as a shopper opens it and posts it back (tests/data.sql holds the stores, setting 500 and the stones).</summary>
public class PageTests
{
    /// <summary>
    /// Ring 500 in size 6 with a round center stone of size 1; the side-stone tests add Shape2 and
    /// Size2.
    /// </summary>
    const string Setting = "RingID=500&RingSize=6&Size1=1&Shape=Round";

    [Fact]
    public async Task OpenShowsTheDealersStyleTheSettingTheListsAndTheScriptValues()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&" + Setting);

        Assert.Equal(200, (int)page.Response.StatusCode);
        // Both lines come from dealer 1's style, so a page that loses the dealer fails here before
        // any label is checked.
        Assert.Contains("body { background-color: #fafafa;}", page.Html);
        Assert.Contains("A:LINK { color: #0000aa; }", page.Html);
        Assert.Equal("500", page.Text("lblStockNo"));
        Assert.Equal("Classic Solitaire", page.Text("lblSettingName"));
        Assert.Equal("14K White Gold", page.Text("lblMetalType"));
        Assert.Equal("6", page.Text("lblSize"));
        Assert.Equal("$1,250.50", page.Text("lblPrice"));
        Assert.Contains("src=\"images/whitebackground/thumbs/ring500.jpg\"", page.Html);
        var grades = new[] { "FL", "IF", "VVS1", "VVS2", "VS1", "VS2", "SI1", "SI2", "SI3", "I1", "I2", "I3" };
        Assert.Equal(grades, page.Options("cmbClarityMin"));
        Assert.Equal(grades, page.Options("cmbClarityMax"));
        // [^$]*? crosses line breaks and stops at the first matching option, so the selected I3
        // must follow the cmbClarityMax select with no '$' between them.
        Assert.Matches("<select name=\"cmbClarityMax\"[^$]*?<option selected=\"selected\" value=\"12\">I3</option>", page.Html);
        Assert.Matches("<select name=\"cmbColorMax\"[^$]*?<option selected=\"selected\" value=\"76\">Fancy</option>", page.Html);
        Assert.Equal(new[] { "All", "AGS", "EGL", "EGL USA", "GIA", "IGI", "None" }, page.Options("cmbCertificate"));
        Assert.Contains("IsSideStones=false;", page.Html);
        Assert.Contains("Shape='Round';", page.Html);
        // The expected values match the query's size ± 0.25: Size1=1 gives 0.75 and 1.25 here, and
        // Size2=0.5 gives 0.25 and 0.75 after the turn to side stones.
        Assert.Contains("CaratMin=0.75;CaratMax=1.25;", page.Html);
        Assert.Contains("InitialCaratMin=0.50;", page.Html);
        Assert.Contains("InitialCaratMax=2.00;", page.Html);
        Assert.Contains("HasLink='Y';GFLinkOption=2;Ecomm=1;", page.Html);
    }

    [Fact]
    public async Task WithSideStonesThePageDoesNotSayThereAreNone()
    {
        var page = new PageClient();
        // Only Shape2 and Size2 differ from the first test, so any change in the script comes from
        // them.
        await page.Open("DealerID=1&" + Setting + "&Shape2=Round&Size2=0.5");

        Assert.Equal("Classic Solitaire", page.Text("lblSettingName"));
        Assert.DoesNotContain("IsSideStones=false", page.Html);
    }

    [Fact]
    public async Task TheDealersCertOverrideMakesTheCertificateList()
    {
        var page = new PageClient();
        await page.Open("DealerID=2&" + Setting); // -IGI|GIA|EGL USA|EGL|AGS

        // The expected list is All followed by the override's names from GIA on, in the override's
        // order and without None.
        Assert.Equal(new[] { "All", "GIA", "EGL USA", "EGL", "AGS" }, page.Options("cmbCertificate"));
    }

    [Fact]
    public async Task ARingIdTheDatabaseRefusesEndsInThePagesErrorMessage()
    {
        var page = new PageClient();
        // A RingID that is not a number must end in the page's message rather than a server error,
        // and the content table must not be drawn.
        await page.Open("DealerID=1&RingID=abc");

        Assert.Contains("There is some problem in loading page", page.Html);
        Assert.DoesNotContain("id=\"tblContent\"", page.Html);
    }

    [Fact]
    public async Task AddToCartGoesToTheDealersCartAddress()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&" + Setting);
        // hdnSelectedSides carries the chosen stone, 101, which becomes DiamondID in dealer 1's
        // cart address.
        await page.PostBack(PageClient.ImageButton("btnSelectCenterStone_Cart").Append(("hdnSelectedSides", "101")).ToArray());

        Assert.Equal(302, (int)page.Response.StatusCode);
        Assert.Equal("https://store.example/cart.aspx?DealerID=1&SettingID=500&DiamondID=101&SettingSize=6", page.Response.Headers.Location?.ToString());

        var sides = new PageClient();
        await sides.Open("DealerID=1&" + Setting + "&DiamondID=103&Shape2=Round&Size2=0.5");
        // When the page opens with DiamondID=103, that stone stays the center one and the chosen
        // 105 goes out as SideStoneID.
        await sides.PostBack(PageClient.ImageButton("btnSelectCenterStone_Cart").Append(("hdnSelectedSides", "105")).ToArray());

        Assert.Equal("https://store.example/cart.aspx?DealerID=1&SettingID=500&DiamondID=103&SideStoneID=105&SettingSize=6", sides.Response.Headers.Location?.ToString());
    }

    [Fact]
    public async Task AddToCartWithoutACartAddressGoesToTheShoppingCartWithTheSideStone()
    {
        var page = new PageClient();
        await page.Open("DealerID=2&" + Setting + "&DiamondID=104&Shape2=Round&Size2=0.5");
        await page.PostBack(PageClient.ImageButton("btnSelectCenterStone_Cart").Append(("hdnSelectedSides", "105")).ToArray());

        Assert.Equal(302, (int)page.Response.StatusCode);
        // EndsWith because the part before secure/ depends on the server the page runs on.
        Assert.EndsWith("secure/shoppingcart.aspx?DealerID=2&SettingID=500&DiamondID=104&SideStoneID=105&SettingSize=6", page.Response.Headers.Location?.ToString());
    }

    [Fact]
    public async Task CompareKeepsTheIdsAndRedirectsToTheComparePage()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&" + Setting);
        // The two checked boxes post as one comma-joined value, and btnCompare's empty value is
        // enough to count as its click.
        await page.PostBack(("btnCompare", ""), ("chkCompare", "101,103"));

        Assert.Equal(302, (int)page.Response.StatusCode);
        Assert.EndsWith("CompareDiamond.aspx?hdnDealerId=1&chkCompare=101,103", page.Response.Headers.Location?.ToString());
        // ckIDs must hold an entry for each compared id, whatever value follows its '='.
        var kept = page.Cookies.GetAllCookies().Single(c => c.Name == "ckIDs").Value;
        Assert.Contains("101=", kept);
        Assert.Contains("103=", kept);
    }

    [Fact]
    public async Task CompareWithNothingCheckedStaysOnThePage()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&" + Setting);
        await page.PostBack(("btnCompare", ""));

        Assert.Equal(200, (int)page.Response.StatusCode);
        // With no stone checked there is neither a redirect nor an error: the page answers 200
        // with no Location.
        Assert.Null(page.Response.Headers.Location);
    }

    [Fact]
    public async Task OpeningWithADiamondShowsTheCenterStoneAndTurnsToSideStones()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&" + Setting + "&DiamondID=103&Shape2=Round&Size2=0.5");

        // Opening with DiamondID and posting the select button must end in the same state, hence
        // the shared checks.
        AssertCenterStone103(page);
    }

    [Fact]
    public async Task SelectingACenterStoneShowsItAndTurnsToSideStones()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&" + Setting + "&Shape2=Round&Size2=0.5");
        await page.PostBack(PageClient.ImageButton("btnSelectCenterStone").Append(("hdnSelectedSides", "103")).ToArray());

        AssertCenterStone103(page);
    }

    [Fact]
    public async Task SelectingWithNoStoneChosenShowsThePagesErrorMessage()
    {
        var page = new PageClient();
        await page.Open("DealerID=1&" + Setting);
        // Without hdnSelectedSides no stone is chosen, and the page shows its error message
        // instead of its content.
        await page.PostBack(PageClient.ImageButton("btnSelectCenterStone"));

        Assert.Contains("There is some problem in loading page", page.Html);
        Assert.DoesNotContain("id=\"tblContent\"", page.Html);
    }

    static void AssertCenterStone103(PageClient page)
    {
        Assert.Equal(200, (int)page.Response.StatusCode);
        Assert.Equal("Princess-cut, D-color, VVS2-clarity diamond", page.Text("lblDiamondInfo"));
        Assert.Equal("103", page.Text("lblDStockNo"));
        Assert.Equal("Fair", page.Text("lblDCutGrade"));
        Assert.Equal("1.10", page.Text("lblDCarat"));
        Assert.Equal("$2,250.00", page.Text("lblDPrice")); // 1,500 marked up 50% in store 1's lower price band
        Assert.Contains("YOUR SELECTED CENTER STONE", page.Html);
        // Shape stays Round after the turn to side stones, though the chosen center stone is
        // Princess-cut.
        Assert.Contains("Shape='Round';", page.Html);
        Assert.Contains("PairCode=3;", page.Html);
        Assert.Contains("CaratMin=0.25;CaratMax=0.75;", page.Html);
        Assert.Contains("InitialCaratMin=0.10;", page.Html);
        Assert.Contains("InitialCaratMax=0.40;", page.Html);
    }
}
