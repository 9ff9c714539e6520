// SelectDiamond.js: the diamond search of SelectDiamondForRing.aspx: filters, carat and price sliders,
// the result table (choose and compare), sorting and pages. It searches through the page's Ajax proxy.

// Set by the page's script blocks (which come after this file); these are their defaults.
var Shape = '';
var PairCode = 0;
var CaratMin = 0;          // the carat range the search starts with
var CaratMax = 0;
var InitialCaratMin = 0;   // the carat slider's ends: the setting's stone carats
var InitialCaratMax = 0;
var IsSideStones = true;
var HasLink = '';
var GFLinkOption = 0;
var Ecomm = 0;
var totalRows = 0;         // rows on a page (0: DEFAULT_ROWS)

var PRICE_TOP = 50000;     // the price slider's top: there the search has no upper price
var DEFAULT_ROWS = 10;
var COLUMNS = [['txtShape', 'Shape'], ['fltCarat', 'Carat'], ['txtColor', 'Color'], ['txtClarity', 'Clarity'],
    ['txtCutGrade', 'Cut Grade'], ['txtCertificate', 'Certificate'], ['fltPrice', 'Price']];

var orderBy = 'fltPrice';
var recordNo = 0;
var searchNo = 0;          // answers to an older search are dropped
var chosenStone = '';
var sliders = {};
var dragging = null;
var resultsDiv = null;

function fnLoad()
{
    var title = document.getElementById('imgSelectStoneTitle');
    if (!title)
    {
        return; // the page shows its error message
    }
    if (Ecomm == 0)
    {
        // a store that takes no orders online: no add-to-cart buttons
        document.getElementById('btnSelectCenterStone_Cart').style.display = 'none';
        document.getElementById('btnSelectCenterStone_Cart2').style.display = 'none';
    }
    var box = document.createElement('div');
    box.id = 'searchBox';
    title.parentNode.insertBefore(box, title.nextSibling);

    var low = Number(InitialCaratMin), high = Number(InitialCaratMax);
    if (!(high > low))
    {
        low = 0;
        high = 10;
    }
    var from = Number(CaratMin), to = Number(CaratMax);
    if (!(to > from))
    {
        from = low;
        to = high;
    }
    sliders.carat = makeSlider(box, 'Carat', low, high, clamp(from, low, high), clamp(to, low, high), 0.01, formatCarat);
    sliders.price = makeSlider(box, 'Price', 0, PRICE_TOP, 0, PRICE_TOP, 100, function (v) { return formatPrice(v) + (v >= PRICE_TOP ? '+' : ''); });

    resultsDiv = document.createElement('div');
    resultsDiv.id = 'searchResults';
    box.appendChild(resultsDiv);

    setAllControlsAndSliders();
    btnSearch_Click();
}

function makeSlider(parent, label, low, high, from, to, step, format)
{
    var row = document.createElement('div');
    row.className = 'sliderRow';
    var track = document.createElement('div');
    track.className = 'sliderTrack';
    var caption = document.createElement('span');
    caption.className = 'sliderLabel';
    var slider = { label: label, low: low, high: high, from: from, to: to, step: step, format: format, track: track, caption: caption, handles: [] };
    for (var i = 0; i < 2; i++)
    {
        var handle = document.createElement('div');
        handle.className = 'sliderHandle';
        handle.onmousedown = (function (which) { return function () { dragging = { slider: slider, which: which }; return false; }; })(i);
        track.appendChild(handle);
        slider.handles.push(handle);
    }
    row.appendChild(track);
    row.appendChild(caption);
    parent.appendChild(row);
    return slider;
}

function sldMouseMove(e)
{
    if (!dragging)
    {
        return true;
    }
    if (e.buttons === 0)
    {
        return sldMouseUp(); // let go outside the body
    }
    var s = dragging.slider;
    var rect = s.track.getBoundingClientRect();
    var x = clamp((e.clientX - rect.left) / rect.width, 0, 1);
    var value = Number((Math.round((s.low + x * (s.high - s.low)) / s.step) * s.step).toFixed(2));
    if (dragging.which == 0)
    {
        s.from = Math.min(value, s.to);
    }
    else
    {
        s.to = Math.max(value, s.from);
    }
    placeSlider(s);
    return false;
}

function sldMouseUp()
{
    if (dragging)
    {
        dragging = null;
        btnSearch_Click();
    }
    return true;
}

function setAllControlsAndSliders()
{
    for (var name in sliders)
    {
        placeSlider(sliders[name]);
    }
}

function placeSlider(s)
{
    var width = s.track.clientWidth;
    for (var i = 0; i < 2; i++)
    {
        var value = i == 0 ? s.from : s.to;
        s.handles[i].style.left = (Math.round((value - s.low) / (s.high - s.low) * width) - 5) + 'px';
    }
    s.caption.textContent = s.label + ': ' + s.format(s.from) + ' - ' + s.format(s.to);
}

// A dropdown pair: a minimum above the maximum moves the other one along.
function setRange(minId, maxId, minChanged)
{
    var min = document.getElementById(minId), max = document.getElementById(maxId);
    if (Number(min.value) > Number(max.value))
    {
        if (minChanged)
        {
            max.value = min.value;
        }
        else
        {
            min.value = max.value;
        }
    }
    btnSearch_Click();
}

function setColorMin(sel) { setRange('cmbColorMin', 'cmbColorMax', true); }
function setColorMax(sel) { setRange('cmbColorMin', 'cmbColorMax', false); }
function setClarityMin(sel) { setRange('cmbClarityMin', 'cmbClarityMax', true); }
function setClarityMax(sel) { setRange('cmbClarityMin', 'cmbClarityMax', false); }
function setCutGradeMin(sel) { setRange('cmbCutGradeMin', 'cmbCutGradeMax', true); }
function setCutGradeMax(sel) { setRange('cmbCutGradeMin', 'cmbCutGradeMax', false); }
function setSymmetryMin(sel) { setRange('cmbSymmetryMin', 'cmbSymmetryMax', true); }
function setSymmetryMax(sel) { setRange('cmbSymmetryMin', 'cmbSymmetryMax', false); }
function setPolishMin(sel) { setRange('cmbPolishMin', 'cmbPolishMax', true); }
function setPolishMax(sel) { setRange('cmbPolishMin', 'cmbPolishMax', false); }
function setFluMin(sel) { setRange('cmbFluMin', 'cmbFluMax', true); }
function setFluMax(sel) { setRange('cmbFluMin', 'cmbFluMax', false); }

// A new search from its first page.
function btnSearch_Click()
{
    recordNo = 0;
    search();
    return false;
}

function search()
{
    var mine = ++searchNo;
    var price = sliders.price;
    dealerid_display_SelectDiamondForRing.fnDiamondSearch(Shape,
        selected('cmbColorMin'), selected('cmbColorMax'), selected('cmbClarityMin'), selected('cmbClarityMax'),
        sliders.carat.from, sliders.carat.to, price.from, price.to, orderBy, recordNo, rowsOnAPage(), 0,
        document.getElementById('hdnDealerId').value, document.getElementById('cmbCertificate').value,
        selected('cmbCutGradeMin'), selected('cmbCutGradeMax'), selected('cmbSymmetryMin'), selected('cmbSymmetryMax'),
        selected('cmbPolishMin'), selected('cmbPolishMax'), 0, 100, 0, 100, selected('cmbFluMin'), selected('cmbFluMax'),
        Number(PairCode), '', false, price.to >= PRICE_TOP,
        function (res) { if (mine == searchNo) showResults(res); });
}

function showResults(res)
{
    if (res.error)
    {
        resultsDiv.innerHTML = '<p class="searchError">The search failed: ' + escapeHtml(res.error) + '</p>';
        return;
    }
    var rows = res.value ? res.value.Rows : [];
    if (rows.length == 0)
    {
        resultsDiv.innerHTML = '<p class="searchEmpty">No diamonds match your search.</p>';
        return;
    }
    var html = ['<table class="resulttable" cellpadding="3" cellspacing="0" width="100%"><tr class="headertable">',
        '<td class="headercell">Select</td><td class="headercell">Compare</td>'];
    for (var c = 0; c < COLUMNS.length; c++)
    {
        var arrow = orderBy == COLUMNS[c][0] ? ' &#9650;' : orderBy == COLUMNS[c][0] + ' DESC' ? ' &#9660;' : '';
        html.push('<td class="headercell"><a href="#" onclick="return sortBy(\'' + COLUMNS[c][0] + '\');">' + COLUMNS[c][1] + arrow + '</a></td>');
    }
    html.push('<td class="headercell">Details</td></tr>');
    for (var i = 0; i < rows.length; i++)
    {
        var r = rows[i], id = escapeHtml(r.intDiamondId);
        html.push('<tr class="resultrow">',
            '<td class="resultcell"><input type="radio" name="rbtnSelect" value="' + id + '" onclick="chosenStone = this.value;"' + (r.intDiamondId == chosenStone ? ' checked="checked"' : '') + ' /></td>',
            '<td class="resultcell"><input type="checkbox" name="chkCompare" value="' + id + '"' + (r.isCompared == '1' ? ' checked="checked"' : '') + ' /></td>',
            cell(r.txtShape), cell(formatCarat(r.fltCarat)), cell(r.txtColor), cell(r.txtClarity), cell(r.txtCutGrade),
            cell(r.txtCertificate), cell(formatPrice(r.fltPrice)),
            '<td class="resultcell"><a href="' + escapeHtml(r.DetailLinkURL + r.QueryStringValues) + '" target="_blank">' + escapeHtml(r.DetailLinkText) + '</a></td></tr>');
    }
    html.push('</table>');

    var total = Number(rows[0].intTotalRecords);
    html.push('<div class="pagerback">Diamonds ' + (recordNo + 1) + ' - ' + (recordNo + rows.length) + ' of ' + total + ' ');
    if (recordNo > 0)
    {
        html.push('<a href="#" onclick="return showPage(-1);">&laquo; Previous</a> ');
    }
    if (recordNo + rowsOnAPage() < total)
    {
        html.push('<a href="#" onclick="return showPage(1);">Next &raquo;</a>');
    }
    html.push('</div>');
    resultsDiv.innerHTML = html.join('');
}

// A header's click sorts by its column, a second click the other way round.
function sortBy(column)
{
    orderBy = orderBy == column ? column + ' DESC' : column;
    btnSearch_Click();
    return false;
}

function showPage(step)
{
    recordNo = Math.max(0, recordNo + step * rowsOnAPage());
    search();
    return false;
}

// The select and cart buttons: the chosen stone goes into hdnSelectedSides and the postback goes on.
function validateRadio(name)
{
    var radios = document.getElementsByName(name);
    for (var i = 0; i < radios.length; i++)
    {
        if (radios[i].checked)
        {
            chosenStone = radios[i].value;
        }
    }
    if (chosenStone == '')
    {
        alert('Please choose a diamond first.');
        return false;
    }
    setSelectedSides(chosenStone);
    return true;
}

// The compare button: only with a diamond checked.
function checkValidation()
{
    var boxes = document.getElementsByName('chkCompare');
    for (var i = 0; i < boxes.length; i++)
    {
        if (boxes[i].checked)
        {
            return true;
        }
    }
    alert('Please check the diamonds to compare.');
    return false;
}

function rowsOnAPage()
{
    return parseInt(totalRows, 10) || DEFAULT_ROWS;
}

function selected(id)
{
    return Number(document.getElementById(id).value);
}

function clamp(value, low, high)
{
    return Math.min(Math.max(value, low), high);
}

function cell(text)
{
    return '<td class="resultcell">' + escapeHtml(text) + '</td>';
}

function formatCarat(value)
{
    return Number(value).toFixed(2);
}

function formatPrice(value)
{
    return '$' + String(Math.round(Number(value))).replace(/\B(?=(\d{3})+(?!\d))/g, ',');
}

function escapeHtml(text)
{
    return String(text == null ? '' : text).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;').replace(/'/g, '&#39;');
}
