/* Line group view: the sections that carry lgView [columns, ntsEx indicators, group, line name]
   are gathered per line, one table for each table layout (column map and first header cell), and
   their rows are interleaved by row key so the groups (line and phase) of one order stand together,
   each row led by its group. Each table has its notes above it: those marked -9 are shared and shown
   once, the others are shown per group. The button switches between this view and the sections. */
(function () {
    var button = document.getElementById('lgViewButton');
    var toolBar = document.getElementById('toolBar');
    if (!button || !toolBar) return;

    function headText(sec) {
        var t = document.getElementById(sec.tableId);
        return t && t.tHead && t.tHead.rows.length > 0 ? t.tHead.rows[0].cells[0].textContent : '';
    }

    var lines = {};
    var names = [];
    (window.ReportSections || []).forEach(function (sec) {
        if (!sec.lgView) return;
        var name = sec.lgView[3];
        if (!lines[name]) {
            lines[name] = { tables: {}, keys: [] };
            names.push(name);
        }
        var line = lines[name];
        var layout = sec.lgView[0].join(',') + '|' + headText(sec);
        if (!line.tables[layout]) {
            line.tables[layout] = [];
            line.keys.push(layout);
        }
        line.tables[layout].push(sec);
    });
    if (names.length === 0) return;

    var view = document.createElement('div');
    view.id = 'lgView';
    view.hidden = true;
    names.forEach(function (name) {
        var line = lines[name];
        var h2 = document.createElement('h2');
        h2.textContent = name;
        view.appendChild(h2);

        line.keys.forEach(function (layout) {
            var group = line.tables[layout];
            var notes = document.createElement('div');
            notes.className = 'notes';
            var shared = {};
            group.forEach(function (sec) {
                var marks = sec.lgView[1];
                (sec.ntsEx || []).forEach(function (text, n) {
                    var div = document.createElement('div');
                    if (marks[n] === -9) {
                        if (shared[text]) return;
                        shared[text] = true;
                        div.textContent = text;
                    } else {
                        div.textContent = sec.lgView[2] + ' ' + text;
                    }
                    notes.appendChild(div);
                });
            });
            view.appendChild(notes);

            var source = document.getElementById(group[0].tableId);
            var table = document.createElement('table');
            table.border = '1';
            if (source && source.tHead) table.appendChild(source.tHead.cloneNode(true));
            var body = document.createElement('tbody');
            var nRows = 0;
            group.forEach(function (sec) { nRows = Math.max(nRows, (sec.data || []).length); });
            for (var r = 0; r < nRows; r++) {
                group.forEach(function (sec) {
                    var row = (sec.data || [])[r];
                    if (!row) return;
                    var columns = sec.lgView[0];
                    var tr = document.createElement('tr');
                    tr.setAttribute('data-key', row[0]);
                    row.forEach(function (text, c) {
                        var label = columns[c] === -9 ? sec.lgView[2] + ' ' + text : text;
                        tr.appendChild(rpCell(label, null));
                    });
                    body.appendChild(tr);
                });
            }
            table.appendChild(body);
            view.appendChild(table);
        });
    });
    toolBar.parentNode.insertBefore(view, toolBar.nextSibling);

    button.hidden = false;
    button.addEventListener('click', function () {
        var open = view.hidden;
        view.hidden = !open;
        var sections = document.querySelectorAll("div[id^='RpSec']");
        for (var i = 0; i < sections.length; i++) sections[i].hidden = open;
        button.textContent = open ? 'Close Line Group View' : 'Open Line Group View';
        if (window.rpApplyRowFilter) window.rpApplyRowFilter();
    });
})();
