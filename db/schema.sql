-- The ring builder's database (PostgreSQL), as the page reads it through the SQL Server stand-in.

-- The stores (dealers): their colours and search options.
CREATE TABLE DealerMembers (
    DealerID int PRIMARY KEY,
    DealerCompany text,
    SearchSortName text,
    SearchSortOrder text,
    BackGroundColor text,
    LinkColor text,
    VisitedLinkColor text,
    ActiveLinkColor text,
    SearchTableBack text,
    DisplayHeader text,
    HeaderLinkColor text,
    DisplayGridBack text,
    DisplayTextColor text,
    DisplayGridFore text,
    TextColor text,
    ShapeOverride text,            -- shapes, '|' between them
    CertOverride text,             -- certificates, '|' between them; a leading '-' excludes one
    MarkUpMethod text,
    HasLink text,
    GFLINKDisplay int,
    Ecommerce int,
    ShowLogoOnGFLink int
);

-- Clarity grades, best first.
CREATE TABLE Clarity (
    Clarity text PRIMARY KEY,
    ClarValue int NOT NULL
);
INSERT INTO Clarity (Clarity, ClarValue) VALUES
    ('FL', 1), ('IF', 2), ('VVS1', 3), ('VVS2', 4), ('VS1', 5), ('VS2', 6),
    ('SI1', 7), ('SI2', 8), ('SI3', 9), ('I1', 10), ('I2', 11), ('I3', 12);

-- The ring settings, by the RingID the page is given.
CREATE TABLE RingBuilderSettings (
    RingID int PRIMARY KEY,
    SettingNumber text,
    SettingName text,
    Metal text,
    Cost numeric(12,2),
    Description text,
    ImageURL text,
    CenterStoneMinimumCarat numeric(6,2),
    CenterStoneMaximumCarat numeric(6,2),
    SideStoneMinimumCarat numeric(6,2),
    SideStoneMaximumCarat numeric(6,2)
);

-- A store's diamond search: markup method (price, size or custom), which suppliers it shows, its detail link.
CREATE TABLE GFLINKFILTER (
    DealerID int PRIMARY KEY,
    MarkUpMethod text,
    DealerSearch text,             -- a SQL condition on DealerID (the suppliers), or empty
    CertOverride text,             -- as in DealerMembers
    DealerCompany text,
    ShapeOverride text,
    SearchPageDetailLinkText text,
    SearchPageDetailLinkURL text
);

-- A store's cart address.
CREATE TABLE RingBuilderProperties (
    DealerID int PRIMARY KEY,
    ShoppingCartURL text
);

CREATE FUNCTION RingBuilderProperties_Select(DealerId int) RETURNS TABLE (ShoppingCartURL text)
    LANGUAGE sql STABLE AS $$
    SELECT p.ShoppingCartURL FROM RingBuilderProperties p WHERE p.DealerID = RingBuilderProperties_Select.DealerId
$$;

-- The diamonds of all suppliers; DealerID is the supplier.
CREATE TABLE DiamondInventory (
    intDiamondId serial PRIMARY KEY,
    DealerID int NOT NULL,
    DealerInventoryNo text,
    GFLinkID text,
    txtShape text,
    fltCarat numeric(6,2),
    txtColor text,
    txtClarity text,
    RealPrice numeric(12,2),
    Certificate text,
    CertificateNo text,
    CERTLINK text,
    fltDepth numeric(5,2),
    fltTable numeric(5,2),
    txtgridle text,
    txtCulet text,
    txtPolish text,
    txtSymmetry text,
    txtFluorescence text,
    fltCrown numeric(5,2),
    txtPavillion text,
    txtMeasurements text,
    txtCutGrade text,
    PairCode int NOT NULL DEFAULT 0,
    Stones int,
    Comments text
);

-- A store's markups, in percent: on bands of RealPrice (price), of carat (size), or by supplier (custom).
CREATE TABLE DealerMarkups (
    DealerID int NOT NULL,
    MarkUpMethod text NOT NULL,
    RangeFrom numeric,
    RangeTo numeric,
    SupplierID int,
    MarkUpPercent numeric NOT NULL
);

-- A polish or symmetry grade's name for its code (VG: Very Good).
CREATE FUNCTION grade_name(grade text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE lower(grade)
        WHEN 'ex' THEN 'Excellent' WHEN 'x' THEN 'Excellent' WHEN 'id' THEN 'Excellent' WHEN 'i' THEN 'Excellent' WHEN 'ideal' THEN 'Excellent'
        WHEN 'vg' THEN 'Very Good' WHEN 'premium' THEN 'Very Good'
        WHEN 'gd' THEN 'Good' WHEN 'g' THEN 'Good'
        WHEN 'f' THEN 'Fair' WHEN 'fr' THEN 'Fair' WHEN 'p' THEN 'Fair' WHEN 'poor' THEN 'Fair'
        ELSE grade END
$$;

-- What the three search procedures answer, a row per diamond.
CREATE TYPE DiamondRow AS (
    intDiamondId int, txtStockNo text, txtShape text, fltCarat numeric, txtColor text, txtClarity text,
    fltPrice numeric, txtCertificate text, fltDepth numeric, fltTable numeric, txtgridle text, txtCulet text,
    txtPolish text, txtSymmetry text, txtFluorescence text, fltCrown numeric, txtPavillion text, txtMeasurements text,
    intClarityPriority int, intColorPriority int, CERTLINK text, DealerID int, RealPrice numeric,
    DealerInventoryNo text, GFLinkID text, Stones int, Comments text, txtCutGrade text, CertificateNo text,
    InventoryOrder int
);

-- The search behind the three procedures; method is what the markup is keyed on: price, size or custom.
-- CertSQL (' AND (...)') and DealerSearch are conditions that the page builds; every other value is a parameter.
CREATE FUNCTION DiamondSearch(method text, DealerLink int, ColorMin int, ColorMax int, ClarityMin int, ClarityMax int,
    CaratMin float8, CaratMax float8, PriceMin float8, PriceMax float8, DepthMin float8, DepthMax float8,
    TableMin float8, TableMax float8, Symmetry text, Polish text, CutGrade text, Shape text, Certificate text,
    CertSQL text, PairCode int, DealerSearch text, OrderBy text, DInventoryID int)
    RETURNS SETOF DiamondRow LANGUAGE plpgsql STABLE AS $$
DECLARE
    query text;
BEGIN
    IF coalesce(OrderBy, '') <> '' AND OrderBy !~* ('^\s*(intDiamondId|txtStockNo|txtShape|fltCarat|txtColor|txtClarity|fltPrice'
        || '|txtCertificate|fltDepth|fltTable|txtgridle|txtCulet|txtPolish|txtSymmetry|txtFluorescence|fltCrown|txtPavillion'
        || '|txtMeasurements|intClarityPriority|intColorPriority|CERTLINK|DealerID|RealPrice|DealerInventoryNo|GFLinkID|Stones'
        || '|Comments|txtCutGrade|CertificateNo|InventoryOrder)(\s+(ASC|DESC))?\s*$') THEN
        RAISE EXCEPTION 'OrderBy % is not a result column', OrderBy;
    END IF;
    query := 'SELECT * FROM (SELECT DiamondInventory.intDiamondId, DealerInventoryNo AS txtStockNo, txtShape, fltCarat, txtColor, txtClarity,'
        || ' round(RealPrice * (100 + coalesce(m.MarkUpPercent, 0)) / 100, 2) AS fltPrice, Certificate AS txtCertificate,'
        || ' fltDepth, fltTable, txtgridle, txtCulet, txtPolish, txtSymmetry, txtFluorescence, fltCrown, txtPavillion, txtMeasurements,'
        || ' c.ClarValue AS intClarityPriority,'
        || ' CASE WHEN length(txtColor) = 1 AND txtColor BETWEEN ''D'' AND ''K'' THEN ascii(txtColor) ELSE 76 END AS intColorPriority,'
        || ' CERTLINK, DiamondInventory.DealerID, RealPrice, DealerInventoryNo, GFLinkID, Stones, Comments, txtCutGrade, CertificateNo,'
        || ' CASE WHEN DiamondInventory.DealerID = $1 THEN 0 ELSE 1 END AS InventoryOrder'
        || ' FROM DiamondInventory LEFT JOIN Clarity c ON c.Clarity = DiamondInventory.txtClarity'
        || ' LEFT JOIN LATERAL (SELECT k.MarkUpPercent FROM DealerMarkups k WHERE k.DealerID = $1 AND k.MarkUpMethod = $2 AND CASE $2'
        || '   WHEN ''price'' THEN DiamondInventory.RealPrice >= k.RangeFrom AND DiamondInventory.RealPrice < k.RangeTo'
        || '   WHEN ''size'' THEN DiamondInventory.fltCarat >= k.RangeFrom AND DiamondInventory.fltCarat < k.RangeTo'
        || '   ELSE k.SupplierID = DiamondInventory.DealerID END LIMIT 1) m ON true'
        || ' WHERE ($3 IS NULL OR DiamondInventory.intDiamondId = $3)'
        || ' AND ($4 IS NULL OR fltCarat >= $4) AND ($5 IS NULL OR fltCarat <= $5)'
        || ' AND ($6 IS NULL OR fltDepth >= $6) AND ($7 IS NULL OR fltDepth <= $7)'
        || ' AND ($8 IS NULL OR fltTable >= $8) AND ($9 IS NULL OR fltTable <= $9)'
        || ' AND (coalesce($10, '''') = '''' OR grade_name(txtSymmetry) = ANY (string_to_array($10, '','')))'
        || ' AND (coalesce($11, '''') = '''' OR grade_name(txtPolish) = ANY (string_to_array($11, '','')))'
        || ' AND (coalesce($12, '''') = '''' OR txtCutGrade = ANY (string_to_array($12, '','')))'
        || ' AND (coalesce($13, ''%'') IN ('''', ''%'') OR lower(txtShape) = lower($13))'
        || ' AND ($14 IS NULL OR coalesce(Certificate, '''') LIKE $14)'
        || ' AND (coalesce($15, 0) = 0 OR DiamondInventory.PairCode = $15)'
        || coalesce(CertSQL, '')
        || CASE WHEN coalesce(DealerSearch, '') = '' THEN '' ELSE ' AND (' || DealerSearch || ')' END
        || ') r WHERE ($16 IS NULL OR intColorPriority >= $16) AND ($17 IS NULL OR intColorPriority <= $17)'
        || ' AND ($18 IS NULL OR intClarityPriority >= $18) AND ($19 IS NULL OR intClarityPriority <= $19)'
        || ' AND ($20 IS NULL OR fltPrice >= $20) AND ($21 IS NULL OR fltPrice <= $21)'
        || ' ORDER BY InventoryOrder' || CASE WHEN coalesce(OrderBy, '') = '' THEN '' ELSE ', ' || OrderBy END;
    RETURN QUERY EXECUTE query USING DealerLink, method, DInventoryID, CaratMin, CaratMax, DepthMin, DepthMax, TableMin, TableMax,
        Symmetry, Polish, CutGrade, Shape, Certificate, PairCode, ColorMin, ColorMax, ClarityMin, ClarityMax, PriceMin, PriceMax;
END
$$;

-- The three procedures the page calls, one per markup method; every parameter may be left out.
DO $$
DECLARE
    method text;
BEGIN
    FOREACH method IN ARRAY ARRAY['Price', 'Size', 'Custom'] LOOP
        EXECUTE format('CREATE FUNCTION proc_GetDiamondsForDiamondLinksBy%s(DealerLink int = NULL, ColorMin int = NULL, ColorMax int = NULL,'
            || ' ClarityMin int = NULL, ClarityMax int = NULL, CaratMin float8 = NULL, CaratMax float8 = NULL, PriceMin float8 = NULL,'
            || ' PriceMax float8 = NULL, DepthMin float8 = NULL, DepthMax float8 = NULL, TableMin float8 = NULL, TableMax float8 = NULL,'
            || ' Symmetry text = NULL, Polish text = NULL, CutGrade text = NULL, Shape text = NULL, Certificate text = NULL,'
            || ' CertSQL text = NULL, PairCode int = NULL, DealerSearch text = NULL, OrderBy text = NULL, Optimize int = NULL,'
            || ' DInventoryID int = NULL) RETURNS SETOF DiamondRow LANGUAGE sql STABLE AS %L', method,
            'SELECT * FROM DiamondSearch(' || quote_literal(lower(method)) || ', $1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12,'
            || ' $13, $14, $15, $16, $17, $18, $19, $20, $21, $22, $24)');
    END LOOP;
END
$$;
