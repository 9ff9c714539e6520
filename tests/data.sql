-- Test data: three stores, a setting, and diamonds of the stores and two suppliers (10, 11).
INSERT INTO DealerMembers (DealerID, DealerCompany, BackGroundColor, LinkColor, VisitedLinkColor, ActiveLinkColor, SearchTableBack,
    DisplayHeader, HeaderLinkColor, DisplayGridBack, DisplayTextColor, DisplayGridFore, TextColor, ShapeOverride, CertOverride,
    MarkUpMethod, HasLink, GFLINKDisplay, Ecommerce, ShowLogoOnGFLink) VALUES
    (1, 'Price Jewels', '#fafafa', '#0000aa', '#550055', '#aa0000', '#999999', '#dddddd', '#111111', '#cccccc', '#222222', '#eeeeee', '#333333', '', '', 'price', 'Y', 2, 1, NULL),
    (2, 'Size & Co', '#000000', '#ffffff', '#ffffff', '#ffffff', '#999999', '#dddddd', '#111111', '#cccccc', '#222222', '#eeeeee', '#333333', '', '-IGI|GIA|EGL USA|EGL|AGS', 'size', '', 0, 0, 0),
    (3, 'Custom Gems', '#ffffff', '#000000', '#000000', '#000000', '#999999', '#dddddd', '#111111', '#cccccc', '#222222', '#eeeeee', '#333333', '', 'EGL|EGL USA|GIA', 'custom', '', 0, 0, 1);

INSERT INTO GFLINKFILTER (DealerID, MarkUpMethod, DealerSearch, CertOverride, DealerCompany, ShapeOverride, SearchPageDetailLinkText, SearchPageDetailLinkURL) VALUES
    (1, 'price', '', '', 'Price Jewels', '', '', ''),
    (2, 'size', 'DealerID IN (2, 10, 11)', 'GIA|AGS|-IGI', 'Size & Co', '', 'More', 'https://store.example/diamond.aspx'),
    (3, 'custom', 'DealerID IN (10, 11)', '-IGI', 'Custom Gems', '', '', '');

INSERT INTO DealerMarkups (DealerID, MarkUpMethod, RangeFrom, RangeTo, SupplierID, MarkUpPercent) VALUES
    (1, 'price', 0, 2000, NULL, 50), (1, 'price', 2000, 100000, NULL, 10),
    (2, 'size', 0, 1, NULL, 20), (2, 'size', 1, 10, NULL, 30),
    (3, 'custom', NULL, NULL, 10, 5), (3, 'custom', NULL, NULL, 11, 100);

INSERT INTO RingBuilderSettings (RingID, SettingNumber, SettingName, Metal, Cost, Description, ImageURL,
    CenterStoneMinimumCarat, CenterStoneMaximumCarat, SideStoneMinimumCarat, SideStoneMaximumCarat) VALUES
    (500, 'S-500', 'Classic Solitaire', '14K White Gold', 1250.5, 'A plain solitaire', 'images/WhiteBackground/ring500.jpg', 0.5, 2, 0.1, 0.4);

INSERT INTO RingBuilderProperties (DealerID, ShoppingCartURL) VALUES (1, 'https://store.example/cart.aspx');

INSERT INTO DiamondInventory (intDiamondId, DealerID, DealerInventoryNo, GFLinkID, txtShape, fltCarat, txtColor, txtClarity, RealPrice,
    Certificate, CertificateNo, CERTLINK, fltDepth, fltTable, txtPolish, txtSymmetry, txtFluorescence, txtCutGrade, PairCode, Stones, Comments) VALUES
    (101, 1, 'A-101', 'G101', 'Round', 1.00, 'E', 'VS1', 1000, 'GIA', 'C101', 'cert/101', 61.5, 57, 'EX', 'VG', 'None', 'Excellent', 0, 1, 'own stone'),
    (102, 10, 'B-102', 'G102', 'Round', 0.90, 'G', 'SI1', 3000, 'IGI', 'C102', 'cert/102', 62.0, 58, 'VG', 'G', 'Strong Blue', 'Good', 0, 1, ''),
    (103, 11, 'C-103', 'G103', 'Princess', 1.10, 'D', 'VVS2', 1500, 'EGL USA', 'C103', 'cert/103', 70.0, 66, 'Excellent', 'Excellent', 'Faint', 'Fair', 0, 1, ''),
    (104, 10, 'B-104', 'G104', 'Round', 1.20, 'H', 'VS2', 4000, 'AGS', 'C104', 'cert/104', 60.0, 56, 'G', 'EX', 'Medium', 'Very Good', 0, 1, ''),
    (105, 11, 'C-105', 'G105', 'Round', 0.20, 'F', 'VS1', 300, 'GIA', 'C105', 'cert/105', 61.0, 57, 'EX', 'EX', 'None', 'Excellent', 3, 2, 'pair');
