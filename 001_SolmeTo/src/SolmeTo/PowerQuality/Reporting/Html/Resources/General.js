/* Fills each section's empty table body, notes and extra notes from window.ReportSections.
   A cell "text¶apath" is a link to path; a section's link[i] makes the first cell of row i a link. */
var rpSeparator = '\u00b6a';

function rpLink(text, href) {
    var a = document.createElement('a');
    a.textContent = text;
    a.href = href;
    return a;
}

function rpCell(text, href) {
    var td = document.createElement('td');
    var at = text.indexOf(rpSeparator);
    if (at >= 0) {
        td.appendChild(rpLink(text.substring(0, at), text.substring(at + rpSeparator.length)));
    } else if (href) {
        td.appendChild(rpLink(text, href));
    } else {
        td.textContent = text;
    }
    if (text.indexOf('FAIL') === 0) td.className = 'fail';
    if (text.indexOf('PASS') === 0) td.className = 'pass';
    return td;
}

function rpNotes(id, lines) {
    var box = document.getElementById(id);
    if (!box || !lines) return;
    for (var i = 0; i < lines.length; i++) {
        var div = document.createElement('div');
        div.textContent = lines[i];
        box.appendChild(div);
    }
}

function rpFillSection(sec) {
    var table = document.getElementById(sec.tableId);
    if (!table || table.tBodies.length === 0 || table.tBodies[0].rows.length > 0) return;
    var body = table.tBodies[0];
    var data = sec.data || [];
    for (var r = 0; r < data.length; r++) {
        var tr = document.createElement('tr');
        for (var c = 0; c < data[r].length; c++) {
            var href = (c === 0 && sec.link) ? sec.link[r] : null;
            tr.appendChild(rpCell(data[r][c], href));
        }
        body.appendChild(tr);
    }
    rpNotes(sec.notesId, sec.notes);
    rpNotes(sec.ntsExId, sec.ntsEx);
}

(window.ReportSections || []).forEach(rpFillSection);
