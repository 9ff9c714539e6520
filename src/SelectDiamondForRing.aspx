<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SelectDiamondForRing.aspx.cs" Inherits="dealerid_display_SelectDiamondForRing" Title="Search Diamond for Creating Ring" %>

<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
    <title>ElmeBex - Search your Diamond for Selected Setting</title>
    <link href="../css/Style.css" rel="stylesheet" type="text/css" />
    <style id="pageStyle" runat="server">
        </style>
	</style>
	<script src="SelectDiamond.js" type="text/javascript"></script>
	<script type="text/javascript" src="numberFormat154.js"></script>
</head>
<body onmouseup="return sldMouseUp()" onmousemove="return sldMouseMove(event)" onresize="setAllControlsAndSliders();" onload="fnLoad();">
	<form runat="server">
	<input id="hdnBuildid" runat="server" type="hidden" value="0" name="hdnBuildid" />
        <input id="hdnDealerId" runat="server" type="hidden" value="0" name="hdnDealerId" />
        <input type="hidden" id="hdnSelectedSides" runat="server" name="hdnSelectedSides" />
					<table id="tblMessage" runat="server" visible="false" border="0" cellpadding="0" cellspacing="0" width="100%">
						<tr>
							<td align="center">
								<b>There is some problem in loading page. Please contact site administrator.</b></td>
						</tr>
					</table>
					<table id="tblContent" runat="server" cellpadding="0" cellspacing="0" width="100%" style="border:solid 1px #9fa1a4;">
						<tr>
							<td style="background-image:url(images/selectedItems.gif); width:650px;height:34px; background-repeat:no-repeat;"> 
						    
						    </td>
						</tr>
						<tr>
							<td> 
						    &nbsp;
						    </td>
						</tr>
						<tr>
							<td align="center" valign="top" style="padding-left:0px;">
								<table border="0" cellpadding="3" cellspacing="0" width="100%">
									<tr>
										<td style="width: 20%; text-align: center;" rowspan="2">
											<asp:Image ID="imgSettingImage" runat="server" Height="100px" Width="100px" /></td>
										<td class="h3" align="left" style="padding-left:10px;">
										YOUR SELECTED SETTING</td>
										<td  class="h3" align="left" style="border-left:solid 1px #9fa1a4;padding-left:10px;">
										 <asp:Label ID="lblCenterTitle" runat="server"></asp:Label></td></tr><tr><td><table><tr><td><asp:Label ID="lblSettingName" runat="server"></asp:Label></td>
												</tr>
												<tr>
													<td class="setting_label" style="width: 40%;">
														STOCK #:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblStockNo" runat="server"></asp:Label></td>
												</tr>
												<tr style="display: none;">
													<td class="setting_label" style="width: 40%;">
														SETTING NUMBER:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblSettingNumber" runat="server"></asp:Label></td>
												</tr>
												<tr>
													<td class="setting_label" style="width: 40%;">
														METAL TYPE:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblMetalType" runat="server"></asp:Label></td>
												</tr>
												<% if (!string.IsNullOrEmpty(RingSize)) { %>
												<tr>
													<td class="setting_label" style="width: 40%;">
														SIZE:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblSize" runat="server"></asp:Label></td>
												</tr>
												<% } %>
												<tr>
													<td class="setting_label" style="width: 40%;">
														PRICE:</td>
													<td class="setting_text" style="width: 60%;" >
														<asp:Label ID="lblPrice" runat="server"></asp:Label></td>
												</tr>
												<tr style="display: none;">
													<td class="setting_label" style="width: 40%;">
														DESCRIPTION:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblDesc" runat="server"></asp:Label></td>
												</tr>
											</table>
										</td>
										<td style="width: 40%;vertical-align:top;border-left:solid 1px #9fa1a4;padding-left:10px;">
											<table id="tblCenterInfo" runat="server" visible="false" border="0" cellpadding="2" cellspacing="0" width="100%">
												<tr>
													<td colspan="2" class="setting_text" style="width: 60%;">
														<asp:Label ID="lblDiamondInfo" runat="server" Text="abcd"></asp:Label></td>
												</tr>
												<tr>
													<td class="setting_label" style="width: 40%;">
														STOCK #:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblDStockNo" runat="server"></asp:Label></td>
												</tr>
												<tr>
													<td class="setting_label" style="width: 40%;">
														CUT GRADE #:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblDCutGrade" runat="server"></asp:Label></td>
												</tr>
												<tr>
													<td class="setting_label" style="width: 40%;">
														CARAT:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblDCarat" runat="server"></asp:Label></td>
												</tr>
												<tr>
													<td class="setting_label" style="width: 40%;">
														PRICE:</td>
													<td class="setting_text" style="width: 60%;">
														<asp:Label ID="lblDPrice" runat="server"></asp:Label></td>
												</tr>
											</table>
										</td>
										
									</tr>
								</table>
							</td>
						</tr>
						<tr>
							<td> 
						    &nbsp;
						    </td>
						</tr>
						<tr>
							<td style="background-image:url(images/refineSearchResult.gif); width:650px;height:34px; background-repeat:no-repeat;"> 
						    
						    </td>
						</tr>
						<tr>
							<td>
								&nbsp;</td>
						</tr>
						<tr>
							<td align="center">
                        <table><tr><td><table><tr><td>
                                                            <asp:DropDownList ID="cmbColorMin" runat="server" onchange="setColorMin(this);" CssClass="style10" Height="20px" Width="55px">
                                                                <asp:ListItem Value="68">D</asp:ListItem>
                                                                <asp:ListItem Value="69">E</asp:ListItem>
                                                                <asp:ListItem Value="70">F</asp:ListItem>
                                                                <asp:ListItem Value="71">G</asp:ListItem>
                                                                <asp:ListItem Value="72">H</asp:ListItem>
                                                                <asp:ListItem Value="73">I</asp:ListItem>
                                                                <asp:ListItem Value="74">J</asp:ListItem>
                                                                <asp:ListItem Value="75">K</asp:ListItem>
                                                                <asp:ListItem Value="76">Fancy</asp:ListItem>
                                                            </asp:DropDownList>
                                                        </td>
                                                        <td width="70" class="style10">
                                                            <asp:DropDownList ID="cmbColorMax" runat="server" onchange="setColorMax(this);" CssClass="style10" Height="20px" Width="55px">
                                                                <asp:ListItem Value="68">D</asp:ListItem>
                                                                <asp:ListItem Value="69">E</asp:ListItem>
                                                                <asp:ListItem Value="70">F</asp:ListItem>
                                                                <asp:ListItem Value="71">G</asp:ListItem>
                                                                <asp:ListItem Value="72">H</asp:ListItem>
                                                                <asp:ListItem Value="73">I</asp:ListItem>
                                                                <asp:ListItem Value="74">J</asp:ListItem>
                                                                <asp:ListItem Value="75">K</asp:ListItem>
                                                                <asp:ListItem Value="76" Selected="True">Fancy</asp:ListItem>
                                                            </asp:DropDownList>
                                                            <asp:DropDownList ID="cmbClarityMin" runat="server" onchange="setClarityMin(this);" CssClass="style10" Height="20px" Width="55px">
                                                            </asp:DropDownList>
                                                        </td>
                                                        <td width="70">
                                                            <asp:DropDownList ID="cmbClarityMax" runat="server" onchange="setClarityMax(this);" CssClass="style10" Height="20px" Width="55px">
                                                            </asp:DropDownList>
                                                            <asp:DropDownList ID="cmbCutGradeMin" runat="server" onchange="setCutGradeMin(this);" CssClass="style10" Height="20px" Width="70px">
                                                                <asp:ListItem Value="1" Selected="True">Ideal</asp:ListItem>
                                                                <asp:ListItem Value="2">Premium</asp:ListItem>
                                                                <asp:ListItem Value="3">Good</asp:ListItem>
                                                                <asp:ListItem Value="4">Fair</asp:ListItem>
                                                            </asp:DropDownList>
                                                        </td>
                                                        <td width="79" height="25">
                                                            <asp:DropDownList ID="cmbCutGradeMax" runat="server" onchange="setCutGradeMax(this);" CssClass="style10" Height="20px" Width="70px">
                                                                <asp:ListItem Value="1">Ideal</asp:ListItem>
                                                                <asp:ListItem Value="2">Premium</asp:ListItem>
                                                                <asp:ListItem Value="3">Good</asp:ListItem>
                                                                <asp:ListItem Value="4" Selected="True">Fair</asp:ListItem>
                                                            </asp:DropDownList>
                                                            <asp:DropDownList ID="cmbSymmetryMin" runat="server" onchange="setSymmetryMin(this);" CssClass="style10" Height="20px" Width="70px">
                                                                <asp:ListItem Value="1" Selected="True">Excellent</asp:ListItem>
                                                                <asp:ListItem Value="2">Very Good</asp:ListItem>
                                                                <asp:ListItem Value="3">Good</asp:ListItem>
                                                                <asp:ListItem Value="4">Fair</asp:ListItem>
                                                            </asp:DropDownList>
                                                        </td>
                                                        <td width="79" height="25">
                                                            <asp:DropDownList ID="cmbSymmetryMax" runat="server" onchange="setSymmetryMax(this);" CssClass="style10" Height="20px" Width="70px">
                                                                <asp:ListItem Value="1">Excellent</asp:ListItem>
                                                                <asp:ListItem Value="2">Very Good</asp:ListItem>
                                                                <asp:ListItem Value="3">Good</asp:ListItem>
                                                                <asp:ListItem Value="4" Selected="True">Fair</asp:ListItem>
                                                            </asp:DropDownList>
                                                            <asp:DropDownList ID="cmbPolishMin" runat="server" onchange="setPolishMin(this);" CssClass="style10" Height="20px" Width="70px">
                                                                <asp:ListItem Value="1" Selected="True">Excellent</asp:ListItem>
                                                                <asp:ListItem Value="2">Very Good</asp:ListItem>
                                                                <asp:ListItem Value="3">Good</asp:ListItem>
                                                                <asp:ListItem Value="4">Fair</asp:ListItem>
                                                            </asp:DropDownList>
                                                        </td>
                                                        <td width="79" height="25">
                                                            <asp:DropDownList ID="cmbPolishMax" runat="server" onchange="setPolishMax(this);" CssClass="style10" Height="20px" Width="70px">
                                                                <asp:ListItem Value="1">Excellent</asp:ListItem>
                                                                <asp:ListItem Value="2">Very Good</asp:ListItem>
                                                                <asp:ListItem Value="3">Good</asp:ListItem>
                                                                <asp:ListItem Value="4" Selected="True">Fair</asp:ListItem>
                                                            </asp:DropDownList>
                                                            <asp:DropDownList ID="cmbFluMin" runat="server" onchange="setFluMin(this);" CssClass="style10" Height="20px" Width="70px">
                                                                <asp:ListItem Value="1" Selected="True">None</asp:ListItem>
                                                                <asp:ListItem Value="2">Faint</asp:ListItem>
                                                                <asp:ListItem Value="3">Medium</asp:ListItem>
                                                                <asp:ListItem Value="4">Strong</asp:ListItem>
                                                                <asp:ListItem Value="5">Very Strong</asp:ListItem>
                                                            </asp:DropDownList>
                                                        </td>
                                                        <td width="79" height="25">
                                                            <asp:DropDownList ID="cmbFluMax" runat="server" onchange="setFluMax(this);" CssClass="style10" Height="20px" Width="70px">
                                                                <asp:ListItem Value="1">None</asp:ListItem>
                                                                <asp:ListItem Value="2">Faint</asp:ListItem>
                                                                <asp:ListItem Value="3">Medium</asp:ListItem>
                                                                <asp:ListItem Value="4">Strong</asp:ListItem>
                                                                <asp:ListItem Value="5" Selected="True">Very Strong</asp:ListItem>
                                                            </asp:DropDownList>
                                                <asp:DropDownList ID="cmbCertificate" runat="server" onchange="btnSearch_Click()" CssClass="style10" Width="80px">
                                                </asp:DropDownList>
                                            </td>
                                            <td align="left" valign="middle" id="tdMatchingPairs" runat="server" width="35%">
                                                
                                            </td>
                                            <td width="42%" id="tdBtn" runat="server" align="right" style="padding-right: 5px;">
                                                
                                            </td>
                                        </tr>
                                    </table>
                                </td>
                            </tr>
                        </table>
								
								
							</td>
						</tr>
						<tr>
							<td>
								&nbsp;</td>
						</tr>
						<tr>
							<td align="center">
								<asp:Image ID="imgSelectStoneTitle" runat="server" />
								<asp:Button ID="btnCompare" runat="server" CssClass="CompareButton" OnClientClick="return checkValidation();" OnClick="btnCompare_Click" />
								<asp:ImageButton ID="btnSelectCenterStone1" runat="server" ImageUrl="~/css/images/btnSelectStone.gif" OnClientClick="return validateRadio('rbtnSelect');" OnClick="btnSelectCenterStone_Click" />
								<asp:ImageButton ID="btnSelectCenterStone_Cart2" runat="server" ImageUrl="~/css/images/btnSelectStone_cart.gif" OnClientClick="return validateRadio('rbtnSelect');" OnClick="btnSelectCenterStone_Cart_Click" />
								<asp:ImageButton ID="btnSelectCenterStone" runat="server" ImageUrl="~/css/images/btnSelectStone.gif" OnClientClick="return validateRadio('rbtnSelect');" OnClick="btnSelectCenterStone_Click" />
								<asp:ImageButton ID="btnSelectCenterStone_Cart" runat="server" ImageUrl="~/css/images/btnSelectStone_cart.gif" OnClientClick="return validateRadio('rbtnSelect');" OnClick="btnSelectCenterStone_Cart_Click" />
							</td>
						</tr>
					</table>
				</td>				
			</tr>
		</table>
        		
	</form>
<script type="text/javascript">
	// The chosen stone (validateRadio in SelectDiamond.js) goes into the hidden field that the select and cart buttons post.
	function setSelectedSides(id)
	{
	    document.getElementById("<%= hdnSelectedSides.ClientID %>").value = id;
	}

	if ('<%= SelectedCenterStone %>' == '')
	{
	    totalRows = '<%= CenterStoneRowCount %>';
	}
	else
	{
	    totalRows = '<%= SideStoneRowCount %>';
	}
</script>
</body>
</html>
