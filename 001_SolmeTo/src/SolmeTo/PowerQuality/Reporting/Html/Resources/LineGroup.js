/* Line group view: the sections that carry lgView [columns, ntsEx indicators, group, line name]
   are gathered per line into one table, each row led by its group (line and phase). Notes marked
   -9 are shared by the line and shown once; the others are shown per group. The button switches
   between this view and the sections. */
(function () {
    var button = document.getElementById('lgViewButton');
    var toolBar = document.getElementById('toolBar');
    if (!button || !toolBar) return;

    var lines = {};
    var names = [];
    (window.ReportSections || []).forEach(function (sec) {
        if (!sec.lgView) return;
        var name = sec.lgView[3];
        if (!lines[name]) {
            lines[name] = [];
            names.push(name);
        }
        lines[name].push(sec);
    });
    if (names.length === 0) return;

    var view = document.createElement('div');
    view.id = 'lgView';
    view.hidden = true;
    names.forEach(function (name) {
        var secs = lines[name];
        var h2 = document.createElement('h2');
        h2.textContent = name;
        view.appendChild(h2);

        var notes = document.createElement('div');
        notes.className = 'notes';
        var shared = {};
        secs.forEach(function (sec) {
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

        var source = document.getElementById(secs[0].tableId);
        var table = document.createElement('table');
        table.border = '1';
        if (source && source.tHead) table.appendChild(source.tHead.cloneNode(true));
        var body = document.createElement('tbody');
        secs.forEach(function (sec) {
            var columns = sec.lgView[0];
            (sec.data || []).forEach(function (row) {
                var tr = document.createElement('tr');
                tr.setAttribute('data-key', row[0]);
                row.forEach(function (text, c) {
                    var label = columns[c] === -9 ? sec.lgView[2] + ' ' + text : text;
                    tr.appendChild(rpCell(label, null));
                });
                body.appendChild(tr);
            });
        });
        table.appendChild(body);
        view.appendChild(table);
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
