// Простой просмотр кусков карты для pda.iMap.aspx: уровень по ширине экрана, щелчок - точка карты сервера.
// Массив images и размеры servmapWidth, servmapHeight пишет страница (pda_iMap).
(function () {
    var level = images[0];
    for (var i = 0; i < images.length; i++) if (images[i][0] <= screen.width) level = images[i];
    var html = '<div id="imap" style="position:relative;overflow:hidden;width:' + level[0] + 'px;height:' + level[1] + 'px">';
    for (var x = 0; x < level[2].length; x++)
        for (var y = 0; y < level[2][x].length; y++)
            html += '<img src="' + level[2][x][y] + '" style="position:absolute;left:' + (x * 250) + 'px;top:' + (y * 250) + 'px;width:250px;height:250px" />';
    var box = document.getElementById('tiles');
    box.innerHTML = html + '</div>';
    box.onclick = function (e) {
        var r = document.getElementById('imap').getBoundingClientRect(), k = servmapWidth / level[0];
        document.location = 'pda.Map.aspx?' + Math.round((e.clientX - r.left) * k) + ',' + Math.round((e.clientY - r.top) * k);
    };
})();
