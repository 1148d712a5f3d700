/* Row filter: the list holds every first-column text of the report's tables; selecting some shows
   only the rows that start with them, and Reset shows all rows again. */
(function () {
    var toggle = document.getElementById('rowFilterToggle');
    var reset = document.getElementById('rowFilterReset');
    var panel = document.getElementById('rowFilterPanel');
    var select = document.getElementById('rowFilterSelect');
    if (!toggle || !reset || !panel || !select) return;

    function rowKey(tr) {
        return tr.cells.length > 0 ? tr.cells[0].textContent : '';
    }

    var seen = {};
    var rows = document.querySelectorAll('table tbody tr');
    for (var i = 0; i < rows.length; i++) {
        var key = rowKey(rows[i]);
        if (seen[key]) continue;
        seen[key] = true;
        var option = document.createElement('option');
        option.textContent = key;
        option.value = key;
        select.appendChild(option);
    }

    function applyFilter() {
        var chosen = {};
        var any = false;
        for (var j = 0; j < select.options.length; j++) {
            if (select.options[j].selected) {
                chosen[select.options[j].value] = true;
                any = true;
            }
        }
        var all = document.querySelectorAll('table tbody tr');
        for (var k = 0; k < all.length; k++) {
            var cell = all[k].getAttribute('data-key') || rowKey(all[k]);
            all[k].style.display = (!any || chosen[cell]) ? '' : 'none';
        }
    }

    toggle.addEventListener('click', function () { panel.hidden = !panel.hidden; });
    select.addEventListener('change', applyFilter);
    reset.addEventListener('click', function () {
        for (var j = 0; j < select.options.length; j++) select.options[j].selected = false;
        applyFilter();
    });
    window.rpApplyRowFilter = applyFilter;
})();
