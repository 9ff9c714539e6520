/*
 * Runs the ring-builder step where a shopper picks a center diamond for a chosen ring setting and,
 * when the setting has side stones, a matching side stone, then sends the choice to a cart page.
 * The first request reads dealer, setting and stone values from the query string into ViewState.
 * It then builds dealer-specific CSS and certificate and clarity lists, loads setting details
 * through LoadSettingInfo, and emits JavaScript variables that drive the client-side search. The
 * browser calls fnDiamondSearch through the Ajax library to get one page of diamonds, built from a
 * dealer filter row, a stored procedure picked by markup method, in-memory cut-grade and
 * fluorescence filters and paging. Postback buttons record the selected stone from a hidden field,
 * switch the page into side-stone mode, redirect to the cart, or store compared diamond ids in
 * session and a cookie before opening the comparison page.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mail;
using System.Web.Security;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BL;
using DA;
using Ajax;

public partial class dealerid_display_SelectDiamondForRing : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected int RowCnt;
    protected bool IsPriceMax;

    #region Properties
    /// <summary>
    /// Every property below keeps its value in ViewState under its own name, so values written on
    /// the first request are still there on later postbacks of this page. Getters pass the raw
    /// entry through Utils.N2E or Utils.N2Z rather than casting it.
    /// </summary>
    private string SortCenterStone
    {
        get { return Utils.N2E(ViewState["SortCenterStone"]); }
        set { ViewState["SortCenterStone"] = value; }
    }

    private string SortSideStone
    {
        get { return Utils.N2E(ViewState["SortSideStone"]); }
        set { ViewState["SortSideStone"] = value; }
    }

    /// <summary>
    /// Dealer key taken from the query string on the first request. It parameterizes the dealer and
    /// filter queries, the stored procedures and every redirect. btnSelectCenterStone_Cart_Click
    /// converts it with Convert.ToInt32, so a non-numeric value fails there and lands in that
    /// handler's catch.
    /// </summary>
    private string DealerID
    {
        get { return Utils.N2E(ViewState["DealerID"]); }
        set { ViewState["DealerID"] = value; }
    }

    private string RingID
    {
        get { return Utils.N2E(ViewState["RingID"]); }
        set { ViewState["RingID"] = value; }
    }

    /// <summary>
    /// Carried unchanged into the setting summary label and into the SettingSize parameter of the
    /// cart URL.
    /// </summary>
    protected string RingSize
    {
        get { return Utils.N2E(ViewState["RingSize"]); }
        set { ViewState["RingSize"] = value; }
    }

    /// <summary>
    /// Center-stone carat requested in the query string; Page_Load turns it into a carat search
    /// window of plus and minus 0.25 for the client script.
    /// </summary>
    private string Size1
    {
        get { return Utils.N2E(ViewState["Size1"]); }
        set { ViewState["Size1"] = value; }
    }

    /// <summary>
    /// The side-stone carat. Together with Shape2 it decides the mode: when Shape2 is empty or "%",
    /// or Size2 is empty or reads as zero through Utils.N2D, the page treats the setting as having
    /// no side stones, both in Page_Load and in the cart handler.
    /// </summary>
    private string Size2
    {
        get { return Utils.N2E(ViewState["Size2"]); }
        set { ViewState["Size2"] = value; }
    }

    private string Shape
    {
        get { return Utils.N2E(ViewState["Shape"]); }
        set { ViewState["Shape"] = value; }
    }

    private string Shape2
    {
        get { return Utils.N2E(ViewState["Shape2"]); }
        set { ViewState["Shape2"] = value; }
    }

    private string Price1
    {
        get { return Utils.N2E(ViewState["Price1"]); }
        set { ViewState["Price1"] = value; }
    }

    private string Price2
    {
        get { return Utils.N2E(ViewState["Price2"]); }
        set { ViewState["Price2"] = value; }
    }

    private string Cert
    {
        get { return Utils.N2E(ViewState["Cert"]); }
        set { ViewState["Cert"] = value; }
    }

    /// <summary>
    /// When present in the query string, the center stone is already chosen and Page_Load opens the
    /// page directly in side-stone mode.
    /// </summary>
    private string DiamondID
    {
        get { return Utils.N2E(ViewState["DiamondID"]); }
        set { ViewState["DiamondID"] = value; }
    }

    private int CutGradeFrom
    {
        get { return Utils.N2Z(ViewState["CutGradeFrom"]); }
        set { ViewState["CutGradeFrom"] = value; }
    }

    private int CutGradeTo
    {
        get { return Utils.N2Z(ViewState["CutGradeTo"]); }
        set { ViewState["CutGradeTo"] = value; }
    }

    private int CutGradeFrom2
    {
        get { return Utils.N2Z(ViewState["CutGradeFrom2"]); }
        set { ViewState["CutGradeFrom2"] = value; }
    }

    private int CutGradeTo2
    {
        get { return Utils.N2Z(ViewState["CutGradeTo2"]); }
        set { ViewState["CutGradeTo2"] = value; }
    }

    private string ColorFrom
    {
        get { return Utils.N2E(ViewState["ColorFrom"]); }
        set { ViewState["ColorFrom"] = value; }
    }

    private string ColorTo
    {
        get { return Utils.N2E(ViewState["ColorTo"]); }
        set { ViewState["ColorTo"] = value; }
    }

    private string ColorFrom2
    {
        get { return Utils.N2E(ViewState["ColorFrom2"]); }
        set { ViewState["ColorFrom2"] = value; }
    }

    private string ColorTo2
    {
        get { return Utils.N2E(ViewState["ColorTo2"]); }
        set { ViewState["ColorTo2"] = value; }
    }

    private int ClarityFrom
    {
        get { return Utils.N2Z(ViewState["ClarityFrom"]); }
        set { ViewState["ClarityFrom"] = value; }
    }

    private int ClarityTo
    {
        get { return Utils.N2Z(ViewState["ClarityTo"]); }
        set { ViewState["ClarityTo"] = value; }
    }

    private int ClarityFrom2
    {
        get { return Utils.N2Z(ViewState["ClarityFrom2"]); }
        set { ViewState["ClarityFrom2"] = value; }
    }

    private int ClarityTo2
    {
        get { return Utils.N2Z(ViewState["ClarityTo2"]); }
        set { ViewState["ClarityTo2"] = value; }
    }

    /// <summary>
    /// Id of the chosen center diamond. It is set from the diamond lookup in Page_Load or
    /// btnSelectCenterStone_Click, or from the hidden field in the cart handler, and it becomes the
    /// DiamondID parameter of the cart URL.
    /// </summary>
    protected string SelectedCenterStone
    {
        get { return Utils.N2E(ViewState["SelectedCenterStone"]); }
        set { ViewState["SelectedCenterStone"] = value; }
    }

    /// <summary>
    /// Set only by the cart handler when the setting has side stones. When non-empty, the cart URL
    /// also carries SideStoneID.
    /// </summary>
    protected string SelectedSideStone
    {
        get { return Utils.N2E(ViewState["SelectedSideStone"]); }
        set { ViewState["SelectedSideStone"] = value; }
    }

    protected int CenterStoneRowCount
    {
        get { return Utils.N2Z(ViewState["CenterStoneRowCount"]); }
        set { ViewState["CenterStoneRowCount"] = value; }
    }

    protected int SideStoneRowCount
    {
        get { return Utils.N2Z(ViewState["SideStoneRowCount"]); }
        set { ViewState["SideStoneRowCount"] = value; }
    }

    /// <summary>
    /// Carat limits of the setting, formatted with two decimals by LoadSettingInfo and written
    /// straight into JavaScript as numeric literals. They stay empty if no setting row is found,
    /// and then no script block is emitted for them.
    /// </summary>
    protected string StoneMinCarat
    {
        get { return Utils.N2E(ViewState["StoneMinCarat"]); }
        set { ViewState["StoneMinCarat"] = value; }
    }

    protected string StoneMaxCarat
    {
        get { return Utils.N2E(ViewState["StoneMaxCarat"]); }
        set { ViewState["StoneMaxCarat"] = value; }
    }

    protected string SideStoneMinCarat
    {
        get { return Utils.N2E(ViewState["SideStoneMinCarat"]); }
        set { ViewState["SideStoneMinCarat"] = value; }
    }

    protected string SideStoneMaxCarat
    {
        get { return Utils.N2E(ViewState["SideStoneMaxCarat"]); }
        set { ViewState["SideStoneMaxCarat"] = value; }
    }

    /// <summary>
    /// These dealer flags are read from DealerMembers on the first request only. The end of
    /// Page_Load reads them back from ViewState on every request to emit HasLink, GFLinkOption and
    /// Ecomm for the browser script.
    /// </summary>
    protected string HasLink
    {
        get { return Utils.N2E(ViewState["HasLink"]); }
        set { ViewState["HasLink"] = value; }
    }

    protected int GFLINKDisplay
    {
        get { return Utils.N2Z(ViewState["GFLINKDisplay"]); }
        set { ViewState["GFLINKDisplay"] = value; }
    }

    protected int Ecomm
    {
        get { return Utils.N2Z(ViewState["Ecomm"]); }
        set { ViewState["Ecomm"] = value; }
    }

    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        // Registration with the Ajax library runs on every request, first load and postback alike,
        // because the rendered page calls fnDiamondSearch in both cases.
        Utility.RegisterTypeForAjax(typeof(dealerid_display_SelectDiamondForRing));

        string strClientScript = string.Empty;
        // All query-string reading, database loading and mode selection happen only on the first
        // request. Postbacks rely on the ViewState-backed properties and on the state kept by the
        // controls.
        if (!IsPostBack)
        {
            SqlConnection conn = null;
            try
            {

                // Query-string values go straight into ViewState-backed properties so the click
                // handlers can still read them after a postback.
                DealerID = Request.QueryString["DealerID"];
                RingID = Request.QueryString["RingID"];
                RingSize = Request.QueryString["RingSize"];
                Size1 = Request.QueryString["Size1"];
                Shape = Request.QueryString["Shape"];
                DiamondID = Request.QueryString["DiamondID"];

                Size2 = Request.QueryString["Size2"];
                Shape2 = Request.QueryString["Shape2"];

                // No side stones: an empty or "%" shape, or a missing or zero size, is reported to
                // the client script as IsSideStones=false. The same four-part test, negated,
                // decides in btnSelectCenterStone_Cart_Click whether the hidden field holds a side
                // stone or a center stone.
                if (string.IsNullOrEmpty(Shape2) || string.IsNullOrEmpty(Size2) || Shape2 == "%" || Utils.N2D(Size2) == 0)
                {
                    strClientScript = "IsSideStones=false;";
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "SideStonesStr", strClientScript, true);
                }

                string strStyle = "";
                string strCertOverride = "";

                // This connection serves only the DealerMembers read. The clarity query opens its
                // own through SQLDA, and this one is closed and disposed below before the setting
                // and diamond lookups run.
                conn = new SqlConnection(Utils.ConnectionString);
                conn.Open();

                // Load Dealer Info
                SqlCommand cmd = new SqlCommand("SELECT *,IsNull(ShowLogoOnGFLink,1) as ShowGFLogo FROM DealerMembers WHERE DealerID = @DealerID", conn);
                cmd.Parameters.AddWithValue("@DealerID", DealerID);

                // If several rows match, strStyle is reset at the top of each iteration, so the
                // last row's colors and flags win. With no row the style stays empty and none of
                // the flags is set.
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    strStyle = "";

                    // Each rule concatenates a dealer color column into CSS text. The finished
                    // text is placed in the pageStyle element through InnerText further down.
                    strStyle = strStyle + "body { background-color: " + rdr["BackGroundColor"] + ";}";

                    strStyle = strStyle + ".tooltip { background-color: #E9E9E9; }";

                    strStyle = strStyle + "A:LINK { color: " + rdr["LinkColor"] + "; }";
                    strStyle = strStyle + "A:VISITED{ color: " + rdr["VisitedLinkColor"] + "; }";
                    strStyle = strStyle + "A:ACTIVE{ color: " + rdr["ActiveLinkColor"] + "; }";

                    strStyle = strStyle + "table.headertable{ border: 1px " + rdr["SearchTableBack"] + " solid; BORDER-COLLAPSE: collapse; HEIGHT: 30px; BACKGROUND-COLOR: " + rdr["DisplayHeader"] + ";}";
                    strStyle = strStyle + "td.headercell{ text-align: center; font-family: Verdana; font-weight: bold; font-size: 10px; color: " + rdr["HeaderLinkColor"] + "; }";

                    strStyle = strStyle + "table.resulttable{ border: 1px " + rdr["DisplayGridBack"] + " solid; BORDER-COLLAPSE: collapse;}";
                    strStyle = strStyle + "td.resultcell{ border: 1px " + rdr["DisplayGridBack"] + " solid; text-align: center; font-family: Verdana; font-weight: normal; font-size: 10px; color: " + rdr["DisplayTextColor"] + ";}";
                    strStyle = strStyle + ".resultrow{ BACKGROUND-COLOR: " + rdr["DisplayGridFore"] + "; }";
                    strStyle = strStyle + ".pagerback{ BACKGROUND-COLOR: " + rdr["DisplayGridFore"] + "; }";

                    strStyle = strStyle + ".tooltipTitle { FONT: 9pt verdana; COLOR: " + rdr["TextColor"] + "; }";
                    strStyle = strStyle + ".griditem { FONT: 8pt Verdana, Arial, Helvetica, sans-serif; COLOR: " + rdr["TextColor"] + "; }";
                    strStyle = strStyle + ".activegriditem { FONT: 8.5pt Verdana, Arial, Helvetica, sans-serif; COLOR: " + rdr["TextColor"] + "; }";
                    strStyle = strStyle + ".boldgriditem { FONT: bold 8pt Verdana, Arial, Helvetica, sans-serif; COLOR: " + rdr["TextColor"] + "; }";

                    // The certificate override is kept locally to build the certificate drop-down
                    // below. The three flags go to ViewState for the closing script block.
                    strCertOverride = rdr["CertOverride"].ToString();
                    HasLink = Utils.N2E(rdr["HasLink"]);
                    GFLINKDisplay = Utils.N2Z(rdr["GFLINKDisplay"]);
                    Ecomm = Utils.N2Z(rdr["Ecommerce"]);
                }
                rdr.Close();
                cmd.Dispose();

                // Load grid parameters
                DataTable dtClarity = SQLDA.ExecuteDataset(Utils.ConnectionString, CommandType.Text, "Select Clarity, ClarValue From Clarity").Tables[0];

                // Both clarity lists bind to the same table, showing Clarity text with ClarValue
                // as the item value.
                cmbClarityMin.DataTextField = "Clarity";
                cmbClarityMin.DataValueField = "ClarValue";
                cmbClarityMin.DataSource = dtClarity;
                cmbClarityMin.DataBind();

                cmbClarityMax.DataTextField = "Clarity";
                cmbClarityMax.DataValueField = "ClarValue";
                cmbClarityMax.DataSource = dtClarity;
                cmbClarityMax.DataBind();

                // Putting the maximum list on its last item, with the minimum list left on its
                // first, makes the initial clarity range span the whole table in the order the
                // query returned it.
                cmbClarityMax.SelectedIndex = cmbClarityMax.Items.Count - 1;

                // Without a dealer override the certificate list is a fixed set: "All" with value
                // "%", then individual certificate names and "None", each using its text as its
                // value.
                if (strCertOverride == "")
                {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Certificate");
                    dt.Columns.Add("CertificateValue");

                    DataRow dr = dt.NewRow();
                    dr["Certificate"] = "All";
                    dr["CertificateValue"] ="%";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr["Certificate"] = "AGS";
                    dr["CertificateValue"] = "AGS";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr["Certificate"] = "EGL";
                    dr["CertificateValue"] = "EGL";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr["Certificate"] = "EGL USA";
                    dr["CertificateValue"] = "EGL USA";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr["Certificate"] = "GIA";
                    dr["CertificateValue"] = "GIA";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr["Certificate"] = "IGI";
                    dr["CertificateValue"] = "IGI";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr["Certificate"] = "None";
                    dr["CertificateValue"] = "None";
                    dt.Rows.Add(dr);

                    cmbCertificate.DataTextField = "Certificate";
                    cmbCertificate.DataValueField = "CertificateValue";
                    cmbCertificate.DataSource = dt;
                    cmbCertificate.DataBind();
                }
                else
                {
                    // With an override, "All" still comes first and the pipe-separated entries
                    // from the dealer record follow. Entries starting with "-" are skipped; they
                    // mark exclusions, which only the SQL builders below use.
                    cmbCertificate.Items.Add(new ListItem("All", "%"));

                    // Entries containing "EGL" are collapsed. The first one that does not also
                    // contain "EGL USA" adds a single "EGL" item and sets eglFound, and later such
                    // entries are dropped. For "A|EGL X|EGL Y|-B" the list becomes All, A, EGL;
                    // entries without "EGL" are added as written.
                    string[] words = strCertOverride.Split('|');
                    bool eglFound = false;

                    //words are the certificates from administration
                    for (int index = 0; index < words.Length; index++)
                    {
                        //included cert
                        if (!words[index].StartsWith("-"))
                        {
                            // Matching is case-insensitive, so lower-case entries count too. The
                            // item added here is the fixed text "EGL USA" or "EGL", not the entry
                            // itself.
                            if ((words[index].IndexOf("EGL", StringComparison.InvariantCultureIgnoreCase) >= 0) && (!eglFound))
                            {
                                if (words[index].IndexOf("EGL USA", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    cmbCertificate.Items.Add(new ListItem("EGL USA", "EGL USA"));
                                }
                                else
                                {
                                    cmbCertificate.Items.Add(new ListItem("EGL", "EGL"));
                                    eglFound = true;
                                }

                            }
                            else if ((words[index].IndexOf("EGL USA", StringComparison.InvariantCultureIgnoreCase) >= 0) || (words[index].IndexOf("EGL", StringComparison.InvariantCultureIgnoreCase) < 0))
                            {
                                // Reached for entries without "EGL", and for entries containing
                                // "EGL USA" once eglFound is set. These keep their original
                                // spelling as both text and value.
                                cmbCertificate.Items.Add(new ListItem(words[index], words[index]));
                            }
                        }
                    }

                }

                // The dealer connection is released here on the normal path; the catch block below
                // closes it when an exception interrupts the work.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    conn = null;
                }

                // The hidden dealer id is posted back and forwarded by btnCompare_Click to the
                // comparison page.
                hdnDealerId.Value = DealerID;

                pageStyle.InnerText = strStyle;

                // A compare cookie from an earlier visit is turned back into a Hashtable and put
                // in session. fnDiamondSearch reads it from there to mark rows already chosen for
                // comparison.
                if (Request.Cookies["ckIDs"] != null)
                {
                    htCompare = GetHashTable(Request.Cookies["ckIDs"]);
                    Session["ckIDs"] = htCompare;
                }

                // The title image starts in center-stone mode and is switched to the side-stone
                // image below when a center stone is already known.
                imgSelectStoneTitle.ImageUrl = "images/selectcenterstone.gif";
                // LoadSettingInfo must run before the carat script blocks below, because it fills
                // StoneMinCarat, StoneMaxCarat, SideStoneMinCarat and SideStoneMaxCarat.
                LoadSettingInfo();
                if (!String.IsNullOrEmpty(DiamondID))
                {
                    // The description joins only the non-empty parts. Shape "Round", color "G" and
                    // clarity "VS1" give "Round-cut, G-color, VS1-clarity diamond", while a row
                    // with only clarity "VS1" gives "VS1-clarity diamond".
                    DataTable dt = LoadDiamonds(DiamondID);
                    if (dt.Rows.Count > 0)
                    {
                        string strTemp = string.Empty;
                        if (Utils.N2E(dt.Rows[0]["txtShape"]) != string.Empty)
                        {
                            strTemp += Utils.N2E(dt.Rows[0]["txtShape"]) + "-cut, ";
                        }
                        if (Utils.N2E(dt.Rows[0]["txtColor"]) != string.Empty)
                        {
                            strTemp += Utils.N2E(dt.Rows[0]["txtColor"]) + "-color, ";
                        }
                        if (Utils.N2E(dt.Rows[0]["txtClarity"]) != string.Empty)
                        {
                            strTemp += Utils.N2E(dt.Rows[0]["txtClarity"]) + "-clarity";
                        }
                        if (strTemp != string.Empty)
                        {
                            strTemp += " diamond";
                        }
                        lblDiamondInfo.Text = strTemp;

                        lblDStockNo.Text = Utils.N2E(dt.Rows[0]["intDiamondId"]);
                        lblDCutGrade.Text = Utils.N2E(dt.Rows[0]["txtCutGrade"]);
                        lblDCarat.Text = Utils.N2D(dt.Rows[0]["fltCarat"]).ToString("F2");
                        lblDPrice.Text = Utils.N2D(dt.Rows[0]["fltPrice"]).ToString("C2");
                        SelectedCenterStone = Utils.N2E(dt.Rows[0]["intDiamondId"]);
                    }

                    // The center-stone panel is shown even when the lookup returned no row. In
                    // that case its labels keep their markup values and SelectedCenterStone is not
                    // set.
                    tblCenterInfo.Visible = true;

                    lblCenterTitle.Text = "YOUR SELECTED CENTER STONE";
                    imgSelectStoneTitle.ImageUrl = "images/selectsidestones.gif";

                    // From here the client search switches to side stones. Shape comes from
                    // Shape2, encoded by JsStringEncode so it can sit inside the single-quoted
                    // literal, and the PairCode variable is set to 3 for the client script.
                    strClientScript = "Shape='" + JsStringEncode(Shape2) + "';";
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "shapeStr", strClientScript, true);


                    strClientScript = "PairCode=3;";
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "pairStr", strClientScript, true);

                    // The setting's side-stone carat limits become the initial carat bounds. They
                    // are written unquoted, as the two-decimal text produced by LoadSettingInfo.
                    if (!string.IsNullOrEmpty(SideStoneMinCarat))
                    {
                        strClientScript = "InitialCaratMin=" + SideStoneMinCarat + ";";
                        ClientScript.RegisterClientScriptBlock(this.GetType(), "mincaratStr", strClientScript, true);
                    }

                    if (!string.IsNullOrEmpty(SideStoneMaxCarat))
                    {
                        strClientScript = "InitialCaratMax=" + SideStoneMaxCarat + ";";
                        ClientScript.RegisterClientScriptBlock(this.GetType(), "maxcaratStr", strClientScript, true);
                    }

                    if (!string.IsNullOrEmpty(Size2))
                    {
                        // The carat window is centered on the requested size. Size2 "0.5" gives
                        // CaratMin=0.25;CaratMax=0.75, with the doubles concatenated using default
                        // formatting.
                        strClientScript = "CaratMin=" + (Utils.N2D(Size2) - 0.25) + ";" + "CaratMax=" + (Utils.N2D(Size2) + 0.25) + ";";
                        ClientScript.RegisterClientScriptBlock(this.GetType(), "carat2Str", strClientScript, true);
                    }

                }
                else
                {
                    // Center-stone mode: the primary Shape and the setting's center-stone carat
                    // limits drive the client search, and no PairCode block is emitted.
                    strClientScript = "Shape='" + JsStringEncode(Shape) + "';";
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "shapeStr", strClientScript, true);

                    if (!string.IsNullOrEmpty(StoneMinCarat))
                    {
                        strClientScript = "InitialCaratMin=" + StoneMinCarat + ";";
                        ClientScript.RegisterClientScriptBlock(this.GetType(), "mincaratStr", strClientScript, true);
                    }

                    if (!string.IsNullOrEmpty(StoneMaxCarat))
                    {
                        strClientScript = "InitialCaratMax=" + StoneMaxCarat + ";";
                        ClientScript.RegisterClientScriptBlock(this.GetType(), "maxcaratStr", strClientScript, true);
                    }

                    if (!string.IsNullOrEmpty(Size1))
                    {
                        // Example: Size1 "1.00" gives CaratMin=0.75;CaratMax=1.25. The key differs
                        // from the side-stone branch's "carat2Str".
                        strClientScript = "CaratMin=" + (Utils.N2D(Size1) - 0.25) + ";" + "CaratMax=" + (Utils.N2D(Size1) + 0.25) + ";";
                        ClientScript.RegisterClientScriptBlock(this.GetType(), "caratStr", strClientScript, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the content table is hidden and the message table shown, and the
                // exception text goes into an HTML comment. The code after this block still runs
                // and emits the flag script.
                if (conn != null)
                {
                    conn.Close();
                }
                tblMessage.Visible = true;
                tblContent.Visible = false;
                Response.Write("<!-- Error in Page_Load " + ex.Message + " -->");
            }
        }

        // Runs on every request, first load or postback, reading the dealer flags back from
        // ViewState. HasLink is emitted as a quoted string only when non-empty, GFLinkOption only
        // when non-zero, and Ecomm always. With GFLINKDisplay 2, Ecomm 0 and no HasLink, the block
        // contains GFLinkOption=2;Ecomm=0;.
        string strScript = "<script language='javascript'>";

        if (HasLink != string.Empty)
        {
            strScript += "HasLink='" + HasLink + "';";
        }

        if (GFLINKDisplay != 0)
        {
            strScript += "GFLinkOption=" + GFLINKDisplay + ";";
        }

        strScript += "Ecomm=" + Ecomm + ";";
        strScript += "</script>";

        // The text already carries its own script tags, so it is registered as raw markup under
        // the key setInitialValues2.
        Page.RegisterClientScriptBlock("setInitialValues2", strScript);
    }

    /// <summary>
    /// Reads the ring setting's details for DealerID and RingID through RingBuilderSettingData and
    /// fills the setting summary labels. Only the first row is used; when none comes back, the
    /// labels and carat properties stay unchanged.
    /// </summary>
    private void LoadSettingInfo()
    {
        RingBuilderSettingData ring = new RingBuilderSettingData(DealerID);
        DataTable dt = ring.SettingDetailData(DealerID, RingID).Tables[0];

        if (dt.Rows.Count > 0)
        {
            lblStockNo.Text = RingID;
            lblSettingNumber.Text = Utils.N2E(dt.Rows[0]["SettingNumber"]);
            lblSettingName.Text = Utils.N2E(dt.Rows[0]["SettingName"]); 
            lblMetalType.Text = Utils.N2E(dt.Rows[0]["Metal"]);
            lblSize.Text = RingSize;
            lblPrice.Text = Utils.N2D(dt.Rows[0]["Cost"]).ToString("C2");
            lblDesc.Text = Utils.N2E(dt.Rows[0]["Description"]);
            // The URL is lower-cased before the folder swap, so the match ignores case. For
            // example ".../WhiteBackground/R1.JPG" becomes ".../whitebackground/thumbs/r1.jpg",
            // and the whole URL ends up lower case.
            imgSettingImage.ImageUrl = Utils.N2E(dt.Rows[0]["ImageURL"]).ToLower().Replace("whitebackground/", "whitebackground/thumbs/");
            // The four carat limits are stored as two-decimal text, 0.5 becoming "0.50", because
            // Page_Load and the click handler emit them unchanged as JavaScript numbers.
            StoneMinCarat = Utils.N2D(dt.Rows[0]["CenterStoneMinimumCarat"]).ToString("F2");
            StoneMaxCarat = Utils.N2D(dt.Rows[0]["CenterStoneMaximumCarat"]).ToString("F2");

            SideStoneMinCarat = Utils.N2D(dt.Rows[0]["SideStoneMinimumCarat"]).ToString("F2");
            SideStoneMaxCarat = Utils.N2D(dt.Rows[0]["SideStoneMaximumCarat"]).ToString("F2");
        }
    }

    /// <summary>
    /// Fetches a single inventory diamond for this dealer. It uses the same dealer-specific stored
    /// procedure choice as fnDiamondSearch, but passes only the dealer, the certificate clause, the
    /// inventory id and the dealer search clause. Callers read only the first row.
    /// </summary>
    private DataTable LoadDiamonds(string DInventoryId)
    {

        #region "CERT SQL"

        // BUILD CERT SQL
        string strSQL = "SELECT * FROM GFLINKFILTER WHERE DealerID=@DealerID";
        // The filter query runs on its own connection built from SQLHelper.GetConnectionString. It
        // is opened before the reader and closed after the loop, or in the catch.
        SqlCommand cmd = new SqlCommand(strSQL, new SqlConnection(SQLHelper.GetConnectionString));
        cmd.Parameters.AddWithValue("@DealerID", DealerID);
        cmd.Connection.Open();
        SqlDataReader rdr = cmd.ExecuteReader();

        string strCertSQL = "";
        // These defaults hold when the dealer has no filter row: the by-size procedure, no
        // certificate clause and an empty dealer search clause.
        string spString = "proc_GetDiamondsForDiamondLinksBySize";
        string dSearch = "";

        try
        {
            // Each filter row overwrites the procedure name, the search clause and the certificate
            // clause, so with several rows the last one wins.
            while (rdr.Read())
            {
                // MarkUpMethod selects the procedure. "price", "size" and "custom" each pick their
                // own procedure, compared case-sensitively, and any other non-empty value keeps
                // the current choice.
                if (rdr["MarkUpMethod"].ToString() != "")
                {
                    if (rdr["MarkUpMethod"].ToString() == "price")
                    {
                        spString = "proc_GetDiamondsForDiamondLinksByPrice";
                    }
                    if (rdr["MarkUpMethod"].ToString() == "size")
                    {
                        spString = "proc_GetDiamondsForDiamondLinksBySize";
                    }
                    if (rdr["MarkUpMethod"].ToString() == "custom")
                    {
                        spString = "proc_GetDiamondsForDiamondLinksByCustom";
                    }
                }

                dSearch = rdr["DealerSearch"].ToString();

                // The override is a pipe-separated list. Plain entries are OR-ed together as
                // required certificate substrings, and entries starting with "-" are AND-ed as
                // excluded ones. "X|-Y" produces " AND ( (CHARINDEX('X', Certificate) <> 0) ) "
                // followed by " AND ( (CHARINDEX('Y', Certificate) = 0) ) ".
                if (rdr["CertOverride"].ToString() != "")
                {
                    strCertSQL = "";
                    string[] words = rdr["CertOverride"].ToString().Split('|');
                    string strCertSQL2 = "";

                    bool bIncluded = false;
                    for (int index = 0; index < words.Length; index++)
                    {
                        if (!words[index].StartsWith("-"))
                        {
                            bIncluded = true;
                            // Some certificate names expand into several substring tests, so that
                            // differently spelled certificate values in inventory still match one
                            // override entry. "None" also matches a set of short codes and null or
                            // empty certificates.
                            if (words[index] == "EGL USA")
                            {
                                strCertSQL += " (CHARINDEX('EGL USA', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGLUSA', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGLNY', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGL U.S.A', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGL Canada', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGLLA', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "EGL Belgium")
                            {
                                strCertSQL += " (CHARINDEX('EGL Belgium', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGL B', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "EGL International")
                            {
                                strCertSQL += " (CHARINDEX('EGL International', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGLINTL', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "EGL Israel")
                            {
                                strCertSQL += " (CHARINDEX('EGL Israel', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGL IL', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "EGL South Africa")
                            {
                                strCertSQL += " (CHARINDEX('EGL South Africa', Certificate) <> 0) OR ";
                                strCertSQL += " (CHARINDEX('EGL S. Africa', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "None")
                            {
                                strCertSQL += " (CHARINDEX('None', Certificate) <> 0) OR ";
                                strCertSQL += " (Certificate = 'N') OR ";
                                strCertSQL += " (Certificate = 'X') OR ";
                                strCertSQL += " (Certificate = 'NO') OR ";
                                strCertSQL += " (Certificate = 'NON') OR ";
                                strCertSQL += " (Certificate = 'NC') OR ";
                                strCertSQL += " (CHARINDEX('NonCert', Certificate) <> 0) OR ";
                                strCertSQL += " (ISNULL(Certificate,'') = '') OR ";
                            }
                            else
                            {
                                strCertSQL += " (CHARINDEX('" + words[index] + "', Certificate) <> 0) OR ";
                            }
                        }
                    }

                    // Trimming three characters removes the trailing "OR " of the last test.
                    // Without any plain entry the clause stays empty instead of becoming an empty
                    // AND group.
                    if (bIncluded)
                    {
                        strCertSQL = " AND (" + strCertSQL.Substring(0, strCertSQL.Length - 3) + ") ";
                    }

                    bIncluded = false;
                    for (int index = 0; index < words.Length; index++)
                    {
                        if (words[index].StartsWith("-"))
                        {
                            bIncluded = true;
                            // The leading "-" is stripped, and the remaining text must not occur
                            // in Certificate.
                            strCertSQL2 += " (CHARINDEX('" + words[index].Substring(1, (words[index].Length - 1)) + "', Certificate) = 0) AND ";
                        }
                    }
                    if (bIncluded)
                    {
                        // Four characters remove the trailing "AND " of the last exclusion.
                        strCertSQL2 = " AND (" + strCertSQL2.Substring(0, strCertSQL2.Length - 4) + ") ";
                    }

                    // Exclusions are appended after the inclusion group, so both must hold. The
                    // combined text is passed to the procedure as @CertSQL.
                    strCertSQL += strCertSQL2;

                }
            }
        }
        catch
        {
            // A read failure closes the connection before rethrowing, so the exception still
            // reaches the caller's catch block.
            cmd.Connection.Close();
            throw;
        }
        rdr.Close();

        cmd.Connection.Close();

        #endregion "CERT SQL"

        // The result query uses a second connection. SqlDataAdapter.Fill opens and closes it
        // itself, because it starts out closed.
        SqlCommand cmd1 = new SqlCommand(spString, new SqlConnection(SQLHelper.GetConnectionString));
        cmd1.CommandType = CommandType.StoredProcedure;

        SqlDataAdapter adp = new SqlDataAdapter();
        adp.SelectCommand = cmd1;

        adp.SelectCommand.Parameters.AddWithValue("@DealerLink", DealerID);
        adp.SelectCommand.Parameters.AddWithValue("@CertSQL", strCertSQL);
        adp.SelectCommand.Parameters.AddWithValue("@DInventoryId", DInventoryId);
        // Every "DealerID" in the dealer search clause is qualified with the DiamondInventory
        // table name. For example "DealerID IN (7)" becomes "DiamondInventory.DealerID IN (7)".
        adp.SelectCommand.Parameters.AddWithValue("@DealerSearch", dSearch.Replace("DealerID", "DiamondInventory.DealerID"));

        DataTable dt = new DataTable();
        adp.Fill(dt);

        return dt;
    }

    /// <summary>
    /// Handles the shopper's center-stone choice on postback. The id comes from hdnSelectedSides,
    /// the stone is looked up through LoadDiamonds, and the page switches to side-stone mode as
    /// Page_Load does when DiamondID arrives in the query string. An empty hidden field hides the
    /// content and shows the message table.
    /// </summary>
    protected void btnSelectCenterStone_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            string strSelectedId = hdnSelectedSides.Value;
            if (!string.IsNullOrEmpty(strSelectedId))
            {
                DataTable dt = LoadDiamonds(strSelectedId);
                if (dt.Rows.Count > 0)
                {
                    string strTemp = string.Empty;
                    if (Utils.N2E(dt.Rows[0]["txtShape"]) != string.Empty)
                    {
                        strTemp += Utils.N2E(dt.Rows[0]["txtShape"]) + "-cut, ";
                    }
                    if (Utils.N2E(dt.Rows[0]["txtColor"]) != string.Empty)
                    {
                        strTemp += Utils.N2E(dt.Rows[0]["txtColor"]) + "-color, ";
                    }
                    if (Utils.N2E(dt.Rows[0]["txtClarity"]) != string.Empty)
                    {
                        strTemp += Utils.N2E(dt.Rows[0]["txtClarity"]) + "-clarity";
                    }
                    if (strTemp != string.Empty)
                    {
                        strTemp += " diamond";
                    }
                    lblDiamondInfo.Text = strTemp;

                    lblDStockNo.Text = Utils.N2E(dt.Rows[0]["intDiamondId"]);
                    lblDCutGrade.Text = Utils.N2E(dt.Rows[0]["txtCutGrade"]);
                    lblDCarat.Text = Utils.N2D(dt.Rows[0]["fltCarat"]).ToString("F2");
                    lblDPrice.Text = Utils.N2D(dt.Rows[0]["fltPrice"]).ToString("C2");
                    SelectedCenterStone = Utils.N2E(dt.Rows[0]["intDiamondId"]);
                }

                tblCenterInfo.Visible = true;

                lblCenterTitle.Text = "YOUR SELECTED CENTER STONE";
                imgSelectStoneTitle.ImageUrl = "images/selectsidestones.gif";

                // On a postback Page_Load registers no shapeStr, pairStr or carat blocks, so these
                // registrations are the ones that reach the browser.
                string strClientScript = "Shape='" + JsStringEncode(Shape2) + "';";
                ClientScript.RegisterClientScriptBlock(this.GetType(), "shapeStr", strClientScript, true);

                strClientScript = "PairCode=3;";
                ClientScript.RegisterClientScriptBlock(this.GetType(), "pairStr", strClientScript, true);

                if (!string.IsNullOrEmpty(SideStoneMinCarat))
                {
                    strClientScript = "InitialCaratMin=" + SideStoneMinCarat + ";";
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "mincaratStr", strClientScript, true);
                }

                if (!string.IsNullOrEmpty(SideStoneMaxCarat))
                {
                    strClientScript = "InitialCaratMax=" + SideStoneMaxCarat + ";";
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "maxcaratStr", strClientScript, true);
                }

                if (!string.IsNullOrEmpty(Size2))
                {
                    // Same window as in Page_Load: Size2 "0.5" yields CaratMin=0.25;CaratMax=0.75.
                    strClientScript = "CaratMin=" + (Utils.N2D(Size2) - 0.25) + ";" + "CaratMax=" + (Utils.N2D(Size2) + 0.25) + ";";
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "carat2Str", strClientScript, true);
                }
            }
            else
            {
                tblMessage.Visible = true;
                tblContent.Visible = false;
            }
        }
        catch (Exception ex)
        {
            // Errors are reported as in Page_Load, with the message placed in an HTML comment.
            tblMessage.Visible = true;
            tblContent.Visible = false;
            Response.Write("<!-- Error in btnSelectCenterStone_Click " + ex.Message + " -->");
        }
        
    }

    /// <summary>
    /// Completes the selection and leaves the page. It records the last hidden-field choice as side
    /// or center stone, looks up a dealer cart URL, and redirects with the setting, stones and size
    /// in the query string.
    /// </summary>
    protected void btnSelectCenterStone_Cart_Click(object sender, ImageClickEventArgs e)
    {
        string strCartURL = "";
        try
        {
            // With side stones the hidden field holds the side stone, since the center stone was
            // already stored in SelectedCenterStone by an earlier step. Without side stones it
            // holds the center stone. An empty field leaves the earlier value in place.
            if (!string.IsNullOrEmpty(Shape2) && !string.IsNullOrEmpty(Size2) && Shape2 != "%" && Utils.N2D(Size2) != 0)
            {
                if (hdnSelectedSides.Value != string.Empty)
                {
                    SelectedSideStone = hdnSelectedSides.Value;
                }
            }
            else
            {
                if (hdnSelectedSides.Value != string.Empty)
                {
                    SelectedCenterStone = hdnSelectedSides.Value;
                }
            }
        
            // RingBuilderProperties_Select returns the dealer's cart address. A null or DBNull
            // result converts to "" and selects the default cart page. Convert.ToInt32 throws on a
            // non-numeric DealerID, and that exception is caught below.
            strCartURL = Convert.ToString(SQLHelper.ExecuteScalar(SQLHelper.GetConnection(),
                                                CommandType.StoredProcedure,
                                                "RingBuilderProperties_Select",
                                                new SqlParameter("@DealerId", Convert.ToInt32(DealerID))
                                                ));
        }
        catch (Exception ex)
        {
            // After an error strCartURL is still "", so the redirect below still happens, to the
            // default cart page.
            tblMessage.Visible = true;
            tblContent.Visible = false;
            Response.Write("<!-- Error in btnSelectCenterStone_Cart_Click " + ex.Message + " -->");
        }
        // Example: DealerID 12, RingID 345, center stone 678, no side stone and RingSize 6 give
        // secure/shoppingcart.aspx?DealerID=12&SettingID=345&DiamondID=678&SettingSize=6.
        if(strCartURL == "")
        {
            if (SelectedSideStone != string.Empty)
            {
                Response.Redirect("secure/shoppingcart.aspx?DealerID=" + DealerID + "&SettingID=" + RingID + "&DiamondID=" + SelectedCenterStone + "&SideStoneID=" + SelectedSideStone + "&SettingSize=" + RingSize);
            }
            else
            {
                Response.Redirect("secure/shoppingcart.aspx?DealerID=" + DealerID + "&SettingID=" + RingID + "&DiamondID=" + SelectedCenterStone + "&SettingSize=" + RingSize);
            }
        }
        else
        {
            // A dealer cart URL receives the same parameters. SideStoneID is included only when a
            // side stone was chosen.
            Response.Redirect(strCartURL + "?DealerID=" + DealerID + "&SettingID=" + RingID + "&DiamondID=" + SelectedCenterStone + (SelectedSideStone != string.Empty ? "&SideStoneID=" + SelectedSideStone : "") + "&SettingSize=" + RingSize);
        }
    }

    /// <summary>
    /// Ajax entry point called by the browser search with the filter values and the paging window.
    /// Read/write session lets it read the compared ids stored under "ckIDs". It returns at most
    /// intNoOfRecords rows starting at intRecordNo, each carrying display fields, detail-link data,
    /// the total match count and a compared flag.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public DataTable fnDiamondSearch(string strShape,
                                int intColorMin, int intColorMax,
                                int intClarityMin, int intClarityMax,
                                double fltCaratMin, double fltCaratMax,
                                double fltPriceMin, double fltPriceMax,
                                string strOrderBy, int intRecordNo,
                                int intNoOfRecords, int intOptimize,
                                string DealerID, 
                                string strCertificate, 
                                int intCutGradeMin, int intCutGradeMax, 
                                int intSymmetryMin, int intSymmetryMax,
                                int intPolishMin, int intPolishMax,
                                double fltDepthMin, double fltDepthMax,
                                double fltTableMin, double fltTableMax,
                                int intFluMin, int intFluMax,
                                int PairCode, string SKUNo, bool isFromSku,
                                bool IsPriceMax
                                )
    {
        // The session table, filled from the cookie by Page_Load or by btnCompare_Click, marks
        // rows already chosen for comparison. Without it the empty table from the field
        // initializer is used, so no row is marked.
        if (Session["ckIDs"] != null)
        {
            htCompare = (Hashtable)Session["ckIDs"];
        }

        #region "CERT STATEMENT"
        string strShape2 = "'" + strShape + "'";
        string strCert1 = "";
        string strLinkText = "Info/Contact";
        string strLinkURL = "DiamondLinkDetail.aspx";
        string strQueryString = "";
        string strDealerCompany = "";
        bool bURL = false;
        string dSearch = "";
        // Cut-grade and fluorescence strings are applied in memory after the query, while symmetry
        // and polish go to the procedure. Each string is empty when the full range is requested.
        string strCutGrade = GetCutGradeString(intCutGradeMin, intCutGradeMax);
        string strSymmetry = GetSymmetryString(intSymmetryMin, intSymmetryMax);
        string strPolish = GetPolishString(intPolishMin, intPolishMax);
        string strFlu = GetFluString(intFluMin, intFluMax);

        // The dealer filter row is read through a connection string named in configuration. This
        // is separate from the SQLHelper connection used for the stone query.
        ConnectionStringSettings GFLINKConnectionSetting = ConfigurationManager.ConnectionStrings["ELMEBEXConnectionString"];

        SqlConnection conn = new SqlConnection(GFLINKConnectionSetting.ConnectionString);
        conn.Open();

        string strSQL = "SELECT * FROM GFLINKFILTER WHERE DealerID=@DealerID";
        SqlCommand cmd = new SqlCommand(strSQL, conn);
        cmd.Parameters.AddWithValue("@DealerID", DealerID);
        SqlDataReader rdr = cmd.ExecuteReader();

        // BUILD CERT SQL
        strCert1 = "";
        // As in LoadDiamonds, MarkUpMethod picks the stored procedure and the certificate override
        // becomes an SQL fragment. This loop also reads the dealer company name, the shape
        // override and custom detail-link text and URL. With several filter rows the last one
        // wins.
        string spString = "proc_GetDiamondsForDiamondLinksBySize";
        
        try
        {
            while (rdr.Read())
            {
                // BUILD SPROC LIST
                if (rdr["MarkUpMethod"].ToString() != "")
                {
                    if (rdr["MarkUpMethod"].ToString() == "price")
                    {
                        spString = "proc_GetDiamondsForDiamondLinksByPrice";
                    }
                    if (rdr["MarkUpMethod"].ToString() == "size")
                    {
                        spString = "proc_GetDiamondsForDiamondLinksBySize";
                    }
                    if (rdr["MarkUpMethod"].ToString() == "custom")
                    {
                        spString = "proc_GetDiamondsForDiamondLinksByCustom";
                    }
                }

                dSearch = rdr["DealerSearch"].ToString();

                strDealerCompany = System.Convert.ToString(rdr["DealerCompany"]);

                // When no shape is requested, the dealer's pipe-separated shape override is turned
                // into a quoted, comma-separated list; "A|B" becomes "'A','B'".
                if (strShape == "")
                {
                    strShape2 = rdr["ShapeOverride"].ToString();
                    if (strShape2 != "")
                    {
                        string[] strShapes = strShape2.Split('|');
                        strShape2 = "";
                        for (int i = 0; i < strShapes.Length; i++)
                        {
                            if (strShapes.Length - 1 != i)
                            {
                                strShape2 += "'" + strShapes[i] + "',";
                            }
                            else
                            {
                                strShape2 += "'" + strShapes[i] + "'";
                            }
                        }
                    }
                }

                // Same certificate clause as in LoadDiamonds: plain entries OR-ed as required
                // substrings and "-" entries AND-ed as excluded ones, passed later as @CertSQL.
                if (rdr["CertOverride"].ToString() != "")
                {
                    strCert1 = "";
                    string[] words = rdr["CertOverride"].ToString().Split('|');
                    string strCert2 = "";
                    bool bIncluded = false;
                    for (int index = 0; index < words.Length; index++)
                    {
                        if (!words[index].StartsWith("-"))
                        {
                            bIncluded = true;
                            if (words[index] == "EGL USA")
                            {
                                strCert1 += " (CHARINDEX('EGL USA', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGLUSA', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGLNY', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGL U.S.A', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGL Canada', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGLLA', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "EGL Belgium")
                            {
                                strCert1 += " (CHARINDEX('EGL Belgium', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGL B', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "EGL International")
                            {
                                strCert1 += " (CHARINDEX('EGL International', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGLINTL', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "EGL Israel")
                            {
                                strCert1 += " (CHARINDEX('EGL Israel', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGL IL', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "EGL South Africa")
                            {
                                strCert1 += " (CHARINDEX('EGL South Africa', Certificate) <> 0) OR ";
                                strCert1 += " (CHARINDEX('EGL S. Africa', Certificate) <> 0) OR ";
                            }
                            else if (words[index] == "None")
                            {
                                strCert1 += " (CHARINDEX('None', Certificate) <> 0) OR ";
                                strCert1 += " (Certificate = 'N') OR ";
                                strCert1 += " (Certificate = 'X') OR ";
                                strCert1 += " (Certificate = 'NO') OR ";
                                strCert1 += " (Certificate = 'NON') OR ";
                                strCert1 += " (Certificate = 'NC') OR ";
                                strCert1 += " (CHARINDEX('NonCert', Certificate) <> 0) OR ";
                                strCert1 += " (ISNULL(Certificate,'') = '') OR ";
                            }
                            else
                            {
                                strCert1 += " (CHARINDEX('" + words[index] + "', Certificate) <> 0) OR ";
                            }
                        }
                    }

                    if (bIncluded)
                    {
                        strCert1 = " AND (" + strCert1.Substring(0, strCert1.Length - 3) + ") ";
                    }

                    bIncluded = false;
                    for (int index = 0; index < words.Length; index++)
                    {
                        if (words[index].StartsWith("-"))
                        {
                            bIncluded = true;
                            strCert2 += " (CHARINDEX('" + words[index].Substring(1, (words[index].Length - 1)) + "', Certificate) = 0) AND ";
                        }
                    }
                    if (bIncluded)
                    {
                        strCert2 = " AND (" + strCert2.Substring(0, strCert2.Length - 4) + ") ";
                    }
                    strCert1 += strCert2;
                }

                // A custom detail URL sets bURL, which switches each row's query string to the
                // long form built in the paging loop. Custom link text alone only changes the link
                // label.
                if (System.Convert.ToString(rdr["SearchPageDetailLinkText"]) != "")
                {
                    strLinkText = System.Convert.ToString(rdr["SearchPageDetailLinkText"]);
                }
                if (System.Convert.ToString(rdr["SearchPageDetailLinkURL"]) != "")
                {
                    strLinkURL = System.Convert.ToString(rdr["SearchPageDetailLinkURL"]);
                    bURL = true;
                }
            }
        }
        catch
        {
            // The connection is closed before rethrowing, so the failed Ajax call does not leave
            // it open.
            conn.Close();
            throw;
        }
        rdr.Close();
        conn.Close();

        #endregion "CERT STATEMENT"

        DataSet dsDiamonds;

        // A SKU lookup sends only the inventory id, dealer, certificate, search clause, order and
        // optimize parameters, and ignores the range filters. Convert.ToInt32 throws on a
        // non-numeric SKUNo.
        if(isFromSku && SKUNo != "")
        {
            dsDiamonds = SQLHelper.ExecuteDataset(
                    SQLHelper.GetConnectionString,
                    CommandType.StoredProcedure,
                    spString,
                    new SqlParameter("@DealerLink", DealerID),
                    new SqlParameter("@CertSQL", strCert1),
                    new SqlParameter("@DealerSearch", dSearch.Replace("DealerID", "DiamondInventory.DealerID")),
                    new SqlParameter("@OrderBy", strOrderBy),
                    new SqlParameter("@Optimize", intOptimize),
                    new SqlParameter("@DInventoryID", Convert.ToInt32(SKUNo))
                    );
              
        }
        else
        {
            // A filter search passes every range to the procedure. With IsPriceMax set, the upper
            // price becomes 9999999 instead of fltPriceMax. @CutGrade is always empty, since cut
            // grade is filtered in memory below.
            dsDiamonds = SQLHelper.ExecuteDataset(
                    SQLHelper.GetConnectionString,
                    CommandType.StoredProcedure,
                    spString,
                    new SqlParameter("@DealerLink", DealerID),
                    new SqlParameter("@ColorMin", intColorMin),
                    new SqlParameter("@ColorMax", intColorMax),
                    new SqlParameter("@ClarityMin", intClarityMin),
                    new SqlParameter("@ClarityMax", intClarityMax),
                    new SqlParameter("@CaratMin", fltCaratMin),
                    new SqlParameter("@CaratMax", fltCaratMax),
                    new SqlParameter("@PriceMin", fltPriceMin),
                    new SqlParameter("@PriceMax", IsPriceMax ? 9999999 : fltPriceMax),
                    new SqlParameter("@DepthMin", fltDepthMin),
                    new SqlParameter("@DepthMax", fltDepthMax),
                    new SqlParameter("@TableMin", fltTableMin),
                    new SqlParameter("@TableMax", fltTableMax),
                    new SqlParameter("@Symmetry", strSymmetry),
                    new SqlParameter("@Polish", strPolish),
                    new SqlParameter("@CutGrade", ""),
                    new SqlParameter("@Shape", strShape),
                    new SqlParameter("@Certificate", strCertificate),
                    new SqlParameter("@CertSQL", strCert1),
                    new SqlParameter("@PairCode", PairCode),
                    new SqlParameter("@DealerSearch", dSearch.Replace("DealerID", "DiamondInventory.DealerID")),
                    new SqlParameter("@OrderBy", strOrderBy),
                    new SqlParameter("@Optimize", intOptimize)
                    );
        }

        #region "SORT BY CUT GRADE"
        // Cut grade applies to round stones only. Round rows with a listed grade are kept, every
        // row whose shape is not round is kept, and the two sets are merged and re-sorted. For
        // grades 2 to 3 the first filter is txtCutGrade IN ('Very Good','Good') AND txtShape =
        // 'round'.
        if (strCutGrade != string.Empty)
        {
            dsDiamonds.Tables[0].DefaultView.RowFilter = "txtCutGrade IN ('" + strCutGrade.Replace(",", "','") + "') AND txtShape = 'round'";
            DataTable dt = dsDiamonds.Tables[0].DefaultView.ToTable();

            dsDiamonds.Tables[0].DefaultView.RowFilter = "txtShape NOT IN ('round')";
            DataTable dt2 = dsDiamonds.Tables[0].DefaultView.ToTable();

            // Appending the non-round rows after the round ones breaks the procedure's order,
            // hence the explicit sort by InventoryOrder and then strOrderBy. strOrderBy must
            // therefore be a valid DataView sort expression over the result columns.
            dt.Merge(dt2);
            dt.DefaultView.Sort = "InventoryOrder," + strOrderBy;
            dt = dt.DefaultView.ToTable();

            // The original table is emptied and refilled from the sorted copy, so the code below
            // can keep reading dsDiamonds.Tables[0].
            dsDiamonds.Tables[0].Clear();
            dsDiamonds.Tables[0].Merge(dt);
        }
        #endregion "SORT BY CUT GRADE"

        #region "SORT BY FLUORESCENCE"
        if (strFlu != string.Empty)
        {
            // Fluorescence filters every shape, and each selected level expands to several
            // spellings. Level 1 gives txtFluorescence IN ('None','',' ','  ','N',...), so blank
            // values count as none.
            dsDiamonds.Tables[0].DefaultView.RowFilter = "txtFluorescence IN ('" + strFlu.Replace(",", "','") + "')";
            DataTable dt = dsDiamonds.Tables[0].DefaultView.ToTable();

            dt.DefaultView.Sort = "InventoryOrder," + strOrderBy;
            dt = dt.DefaultView.ToTable();

            dsDiamonds.Tables[0].Clear();
            dsDiamonds.Tables[0].Merge(dt);
        }
        #endregion "SORT BY FLUORESCENCE"

        // The count is taken after the in-memory filters, so intTotalRecords reflects what the
        // shopper can page through.
        int myRecordCount = dsDiamonds.Tables[0].Rows.Count;
        DataTable dtResult = new DataTable();

        // Every result column is string-typed, because Columns.Add(name) defaults to string.
        // Numbers such as fltCarat are therefore stored as text.
        dtResult.Columns.Add("intDiamondId");
        dtResult.Columns.Add("txtStockNo");
        dtResult.Columns.Add("txtShape");
        dtResult.Columns.Add("fltCarat");
        dtResult.Columns.Add("txtColor");
        dtResult.Columns.Add("txtClarity");
        dtResult.Columns.Add("fltPrice");
        dtResult.Columns.Add("txtCertificate");
        dtResult.Columns.Add("fltDepth");
        dtResult.Columns.Add("fltTable");
        dtResult.Columns.Add("txtgridle");
        dtResult.Columns.Add("txtCulet");
        dtResult.Columns.Add("txtPolish");
        dtResult.Columns.Add("txtSymmetry");
        dtResult.Columns.Add("txtFluorescence");
        dtResult.Columns.Add("fltCrown");
        dtResult.Columns.Add("txtPavillion");
        dtResult.Columns.Add("txtMeasurements");
        dtResult.Columns.Add("intClarityPriority");
        dtResult.Columns.Add("intColorPriority");
        dtResult.Columns.Add("CERTLINK");
        dtResult.Columns.Add("DealerID");
        dtResult.Columns.Add("RealPrice");
        dtResult.Columns.Add("DealerInventoryNo");
        dtResult.Columns.Add("GFLinkID");
        dtResult.Columns.Add("Stones");
        dtResult.Columns.Add("Comments");
        dtResult.Columns.Add("intOptimize");
        dtResult.Columns.Add("sr_id");
        dtResult.Columns.Add("intTotalRecords");
        dtResult.Columns.Add("DetailLinkText");
        dtResult.Columns.Add("DetailLinkURL");
        dtResult.Columns.Add("QueryStringValues");
        dtResult.Columns.Add("txtCutGrade");
        dtResult.Columns.Add("isCompared");
        dtResult.Columns.Add("CertificateNo");

        int rowCount = 0;

        #region "LOOP THROUGH"
        // Paging walks rows from the start, and rowCount always equals i. Only rows with
        // intRecordNo <= rowCount < intRecordNo + intNoOfRecords are copied. With intRecordNo 20
        // and intNoOfRecords 10, rows 20 to 29 are returned with sr_id 20 to 29, and the loop
        // stops at row 30.
        for (int i = 0; i < myRecordCount; i++)
        {
            if (rowCount >= intRecordNo && rowCount < (intRecordNo + intNoOfRecords))
            {
                strQueryString = "";
                string strStoneCount = "";
                // An empty or "0" stone count is reported as 1 in the detail link.
                if (Convert.ToString(dsDiamonds.Tables[0].Rows[i]["Stones"]) == "" || Convert.ToString(dsDiamonds.Tables[0].Rows[i]["Stones"]) == "0")
                {
                    strStoneCount = "1";
                }
                else
                {
                    strStoneCount = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["Stones"]);
                }

                // Without a custom detail URL the link needs only the dealer and the diamond id.
                // With one, the full stone description is appended so the target page can show the
                // stone, and free-text fields pass through Server.UrlEncode.
                if (bURL == false)
                {
                    strQueryString = "?DealerLink=" + DealerID + "&DID=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["intDiamondId"]);
                }
                else
                {
                    strQueryString = "?GFDNO=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["GFLinkID"]) + "&DealerLink=" + DealerID + "&DetailLink=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["intDiamondId"]);
                    strQueryString = strQueryString + "&stoneinventoryno=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["intDiamondId"]);
                    strQueryString = strQueryString + "&stonevendor=elmebex&stonecut=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtShape"]);
                    strQueryString = strQueryString + "&stonesize=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["fltCarat"]);
                    strQueryString = strQueryString + "&stonecolor=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtColor"]);
                    strQueryString = strQueryString + "&stoneclarity=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtClarity"]);
                    // The price is rounded to whole units with F0, the same format used for the
                    // fltPrice column below.
                    strQueryString = strQueryString + "&stoneprice=" + Utils.N2D(dsDiamonds.Tables[0].Rows[i]["fltPrice"]).ToString("F0");
                    strQueryString = strQueryString + "&stonecost=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["RealPrice"]);
                    strQueryString = strQueryString + "&stonecertificate=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtCertificate"]);
                    strQueryString = strQueryString + "&stonedepth=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["fltDepth"]);
                    strQueryString = strQueryString + "&stonetablemeasure=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["fltTable"]);
                    strQueryString = strQueryString + "&stonecutgrade=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtCutGrade"]);
                    strQueryString = strQueryString + "&stonepolish=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtPolish"]);
                    strQueryString = strQueryString + "&stonegirdle=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtgridle"]);
                    strQueryString = strQueryString + "&stoneculet=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtCulet"]);
                    strQueryString = strQueryString + "&stonesymmetry=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtSymmetry"]);
                    strQueryString = strQueryString + "&stoneflouresence=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtFluorescence"]);
                    strQueryString = strQueryString + "&stonecrown=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["fltCrown"]);
                    strQueryString = strQueryString + "&stonepavilion=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtPavillion"]);
                    strQueryString = strQueryString + "&stonemeasurements=" + Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtMeasurements"]);
                    strQueryString = strQueryString + "&dealerstockno=" + Server.UrlEncode(Convert.ToString(dsDiamonds.Tables[0].Rows[i]["DealerInventoryNo"]));
                    strQueryString = strQueryString + "&dealercompany=" + Server.UrlEncode(strDealerCompany);
                    strQueryString = strQueryString + "&stonecount=" + strStoneCount;
                    strQueryString = strQueryString + "&stonecomments=" + Server.UrlEncode(Convert.ToString(dsDiamonds.Tables[0].Rows[i]["Comments"]));
                    strQueryString = strQueryString + "&offset=0";
                    strQueryString = strQueryString + "&manuid=" + Utils.N2E(dsDiamonds.Tables[0].Rows[i]["DealerId"]);
                    strQueryString = strQueryString + "&certlink=" + Server.UrlEncode(Utils.N2E(dsDiamonds.Tables[0].Rows[i]["CertLink"]));
                }

                DataRow dr = dtResult.NewRow();

                dr["intDiamondId"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["intDiamondId"]);
                dr["txtStockNo"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtStockNo"]);
                dr["txtShape"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtShape"]);
                dr["fltCarat"] = dsDiamonds.Tables[0].Rows[i]["fltCarat"];
                dr["txtColor"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtColor"]);
                dr["txtClarity"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtClarity"]);
                // Example: a price of 1234.6 is shown as "1235".
                dr["fltPrice"] = Utils.N2D(dsDiamonds.Tables[0].Rows[i]["fltPrice"]).ToString("F0");
                dr["txtCertificate"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtCertificate"]);
                dr["fltDepth"] = dsDiamonds.Tables[0].Rows[i]["fltDepth"];
                dr["fltTable"] = dsDiamonds.Tables[0].Rows[i]["fltTable"];
                dr["txtgridle"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtgridle"]);
                dr["txtCulet"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtCulet"]);
                // Polish and symmetry grades are normalized by SetSymmentryText, so "VG" and "very
                // good" both appear as "Very Good".
                dr["txtPolish"] = SetSymmentryText(Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtPolish"]));
                dr["txtSymmetry"] = SetSymmentryText(Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtSymmetry"]));
                dr["txtFluorescence"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtFluorescence"]);
                dr["fltCrown"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["fltCrown"]);
                dr["txtPavillion"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtPavillion"]);
                dr["txtMeasurements"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtMeasurements"]);
                dr["intClarityPriority"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["intClarityPriority"]);
                dr["intColorPriority"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["intColorPriority"]);
                dr["CERTLINK"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["CERTLINK"]);
                dr["DealerID"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["DealerID"]);
                dr["RealPrice"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["RealPrice"]);
                dr["DealerInventoryNo"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["DealerInventoryNo"]);
                dr["GFLinkID"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["GFLinkID"]);
                dr["Stones"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["Stones"]);
                dr["Comments"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["Comments"]);
                dr["intOptimize"] = intOptimize;
                dr["sr_id"] = rowCount;
                dr["intTotalRecords"] = myRecordCount;
                dr["DetailLinkText"] = strLinkText;
                dr["DetailLinkURL"] = strLinkURL;
                dr["QueryStringValues"] = strQueryString;
                dr["txtCutGrade"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["txtCutGrade"]);
                // isCompared is "1" for ids present in the compare table and "0" otherwise.
                if (htCompare.ContainsKey(Convert.ToString(dsDiamonds.Tables[0].Rows[i]["intDiamondId"])))
                {
                    dr["isCompared"] = "1";
                }
                else
                {
                    dr["isCompared"] = "0";
                }

                dr["CertificateNo"] = Convert.ToString(dsDiamonds.Tables[0].Rows[i]["CertificateNo"]);

                dtResult.Rows.Add(dr);
            }

            // The loop stops once the window is filled, so rows after it are never visited.
            // myRecordCount still counts them.
            if (rowCount >= (intRecordNo + intNoOfRecords))
            {
                break;
            }
            rowCount++;
        }
        #endregion "LOOP THROUGH"

        // The filter connection was already closed after the reader, so this step only disposes
        // it.
        if (conn != null)
        {
            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
            conn.Dispose();
            conn = null;
        }

        return dtResult;
    }

    /// <summary>
    /// Sends the checked chkCompare ids to the comparison page and keeps the date each id was first
    /// stored. Ids already in the cookie keep their saved value, new ids get today's date as
    /// MM/dd/yyyy, and ids no longer checked are dropped. Session and cookie are both updated
    /// before the redirect; nothing happens when no box is checked.
    /// </summary>
    protected void btnCompare_Click(object sender, EventArgs e)
    {
        Hashtable htStored = new Hashtable();
        Hashtable htCompared = new Hashtable();
        string strCompareIds = string.Empty;
        if (Request["chkCompare"] != null)
        {
            strCompareIds = Request["chkCompare"];
            if (Request.Cookies["ckIDs"] != null)
            {
                htStored = GetHashTable(Request.Cookies["ckIDs"]);
            }

            // Ids must be distinct, because Hashtable.Add throws on a repeated key. For "5,8" with
            // 5 already stored under an earlier date, 5 keeps that date and 8 gets today's date.
            string[] ids = strCompareIds.Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                if (!htStored.ContainsKey(ids[i]))
                {
                    htCompared.Add(ids[i], DateTime.Today.ToString("MM/dd/yyyy"));
                }
                else
                {
                    htCompared.Add(ids[i], htStored[ids[i]].ToString());
                }
            }

            Session["ckIDs"] = htCompared;
            SaveHashtableInCookie(htCompared);

            // The dealer id and the checked ids are forwarded to the comparison page as posted.
            Response.Redirect("CompareDiamond.aspx?hdnDealerId=" + Request["hdnDealerId"] + "&chkCompare=" + Request["chkCompare"]);
        }
    }

    /// <summary>
    /// Copies a multi-value cookie's key/value pairs into a new Hashtable. Any exception, such as a
    /// repeated key or a value without a key, ends the copy silently and returns the pairs read so
    /// far.
    /// </summary>
    private Hashtable GetHashTable(HttpCookie objCookie)
    {
        Hashtable ret = new Hashtable();
        try
        {
            for (int i = 0; i < objCookie.Values.Count; ++i)
                ret.Add(objCookie.Values.Keys[i].ToString(), objCookie.Values[i].ToString());
        }
        catch { }

        return ret;
    }

    /// <summary>
    /// Writes every pair of the table as subkeys of the response cookie "ckIDs". Response.Cookies
    /// creates the cookie when the response does not hold it yet, and the long expiry keeps the
    /// selection across browser sessions.
    /// </summary>
    private void SaveHashtableInCookie(Hashtable ht)
    {
        HttpCookie objCookie = Response.Cookies["ckIDs"];
        foreach (DictionaryEntry de in ht)
            objCookie.Values.Add(de.Key.ToString(), de.Value.ToString());

        objCookie.Expires = DateTime.Now.AddYears(100);
    }

    protected int SrNo = 1;
    /// <summary>
    /// Compare table for the current request. It is filled from the cookie in Page_Load or from
    /// session in fnDiamondSearch, and read when setting isCompared.
    /// </summary>
    private Hashtable htCompare = new Hashtable();
    string strQuery = "";

    /// <summary>
    /// Turns a numeric cut-grade range into a comma list of grade names for the DataView filter.
    /// The full range 1 to 4 returns "" and disables the filter, and 2 to 3 returns "Very
    /// Good,Good". A reversed pair returns "", and values outside 1 to 4 add nothing. The trailing
    /// comma is trimmed.
    /// </summary>
    private string GetCutGradeString(int CutGradeMin, int CutGradeMax)
    {
        int iCutGradeMin = Utils.N2Z(CutGradeMin);
        int iCutGradeMax = Utils.N2Z(CutGradeMax);
        if (iCutGradeMin == 1 && iCutGradeMax == 4)
        {
            return string.Empty;
        }

        string strResult = string.Empty;
        for (int i = iCutGradeMin; i <= iCutGradeMax; ++i)
        {
            switch (i)
            {
                case 1:
                    strResult += "Excellent,";
                    break;
                case 2:
                    strResult += "Very Good,";
                    break;
                case 3:
                    strResult += "Good,";
                    break;
                case 4:
                    strResult += "Fair,";
                    break;
            }
        }
        if (strResult != string.Empty)
        {
            strResult = strResult.Substring(0, strResult.Length-1);
        }
        return strResult;
    }

    /// <summary>
    /// Same scheme over five fluorescence levels, except each level contributes several spellings
    /// of its grade. The full range 1 to 5 returns "" and disables the filter.
    /// </summary>
    private string GetFluString(int FluMin, int FluMax)
    {
        int iFluMin = Utils.N2Z(FluMin);
        int iFluMax = Utils.N2Z(FluMax);
        if (iFluMin == 1 && iFluMax == 5)
        {
            return string.Empty;
        }

        string strResult = string.Empty;
        for (int i = iFluMin; i <= iFluMax; ++i)
        {
            switch (i)
            {
                case 1:
                    strResult += "None,, ,  ,N,NO,NILL,NON,NIL,";
                    break;
                case 2:
                    strResult += "Faint,Faint Blue,Faint White,Faint Yellow,F,FNT,NEGLIGIBLE,FA,FB,FNT B,FW,FY,Slight,SL,SLI,Very Slight,VSLG,VSL,";
                    break;
                case 3:
                    strResult += "Medium,Medium Blue,Medium White,Medium Yellow,M,MED,MOD,MB,MED B,MW,MY,";
                    break;
                case 4:
                    strResult += "Strong,Strong Blue,Strong White,Strong Yellow,S,STG,ST,SB,SW,SY,";
                    break;
                case 5:
                    strResult += "Very Strong,Very Strong Blue,Very Strong White,Very Strong Yellow,VSB,VSW,VSY,VS,VST,";
                    break;
            }
        }
        if (strResult != string.Empty)
        {
            strResult = strResult.Substring(0, strResult.Length - 1);
        }
        return strResult;
    }

    private string GetSymmetryString(int SymmetryMin, int SymmetryMax)
    {
        int iSymmetryMin = Utils.N2Z(SymmetryMin);
        int iSymmetryMax = Utils.N2Z(SymmetryMax);
        if (iSymmetryMin == 1 && iSymmetryMax == 4)
        {
            return string.Empty;
        }

        string strResult = string.Empty;
        for (int i = iSymmetryMin; i <= iSymmetryMax; ++i)
        {
            switch (i)
            {
                case 1:
                    strResult += "Excellent,";
                    break;
                case 2:
                    strResult += "Very Good,";
                    break;
                case 3:
                    strResult += "Good,";
                    break;
                case 4:
                    strResult += "Fair,";
                    break;
            }
        }
        if (strResult != string.Empty)
        {
            strResult = strResult.Substring(0, strResult.Length - 1);
        }
        return strResult;
    }

    private string GetPolishString(int PolishMin, int PolishMax)
    {
        int iPolishMin = Utils.N2Z(PolishMin);
        int iPolishMax = Utils.N2Z(PolishMax);
        if (iPolishMin == 1 && iPolishMax == 4)
        {
            return string.Empty;
        }

        string strResult = string.Empty;

        for (int i = iPolishMin; i <= iPolishMax; ++i)
        {
            switch (i)
            {
                case 1:
                    strResult += "Excellent,";
                    break;
                case 2:
                    strResult += "Very Good,";
                    break;
                case 3:
                    strResult += "Good,";
                    break;
                case 4:
                    strResult += "Fair,";
                    break;
            }
        }
        if (strResult != string.Empty)
        {
            strResult = strResult.Substring(0, strResult.Length - 1);
        }
        return strResult;
    }

    private static string JsStringEncode(string value)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (char c in Utils.N2E(value))
        {
            if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
            {
                sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Maps the many grade spellings found in inventory to four display names, ignoring case. "EX",
    /// "ideal" and "I" give "Excellent", "gd" gives "Good", and "P" gives "Fair". Any other value,
    /// including empty, is returned unchanged in its original case.
    /// </summary>
    private string SetSymmentryText(string strSymmentry)
    {
        string strResult = string.Empty;

        // Lower-casing first lets one case list cover "VG", "Vg" and "vg".
        switch (strSymmentry.ToLower())
        {
            case "excellent":
            case "ideal":
            case "ex":
            case "x":
            case "i":
            case "id":
                strResult = "Excellent";
                break;
            case "very good":
            case "premium":
            case "vg":
                strResult = "Very Good";
                break;
            case "good":
            case "gd":
            case "g":
                strResult = "Good";
                break;
            case "fair":
            case "poor":
            case "f":
            case "p":
            case "fr":
                strResult = "Fair";
                break;
            default:
                strResult = strSymmentry;
                break;
        }
        return strResult;
    }
}
