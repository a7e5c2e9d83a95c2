<%@ Page Language="C#" AutoEventWireup="true" Inherits="Allabex.Web.ArmRuk.FormMaps" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>Карта региона</title>
    <style type="text/css">
        #info { position: absolute; display: none; background: #ffffe0; border: 1px solid #888; padding: 4px; }
        #menu { position: absolute; display: none; background: #fff; border: 1px solid #888; padding: 4px; }
    </style>
    <script type="text/javascript">
        var mapX = 0, mapY = 0;
        function point(e) {
            e = e || window.event;
            var r = document.getElementById('MapImg').getBoundingClientRect();
            mapX = Math.round(e.clientX - r.left); mapY = Math.round(e.clientY - r.top);
            document.getElementById('KoordXY').innerHTML = 'X:' + mapX + '  Y:' + mapY;
            return e;
        }
        function text(v) { return v.replace(/\|/g, '<br />'); }
        function MapsMouseMove(e) {
            e = point(e);
            var res = FormMaps.GetRaionInfo(mapX, mapY);
            var info = document.getElementById('info');
            if (res.error || res.value == 'NoInfo') { info.style.display = 'none'; return; }
            info.innerHTML = text(res.value);
            info.style.left = (e.clientX + 15) + 'px'; info.style.top = (e.clientY + 15) + 'px';
            info.style.display = 'block';
        }
        function MapsMouseOut() { document.getElementById('info').style.display = 'none'; }
        function MapsClick(e) {
            point(e);
            var res = FormMaps.MapsClick(mapX, mapY);
            if (res.error || res.value == 'NoInfo') return;
            var cm = res.value.split('^');
            var name = (FormMaps.GetRaionInfo(mapX, mapY).value || '').split('|')[0];
            window.open('FormMapDetails.aspx?corr=' + cm[0] + '&mode=' + cm[1] + '&start=' + document.getElementById('usdBegin').value +
                '&end=' + document.getElementById('usdEnd').value + '&name=' + encodeURIComponent(asCp1251(name)));
        }
        // FormMapDetails перекодирует имя из windows-1251 (кодировка запросов сайта на IIS): передаем его в том же виде
        function asCp1251(s) { return new TextDecoder('windows-1251').decode(new TextEncoder().encode(s)); }
        // Простое меню для строк YMenu.addItem(номер, родитель, текст[, действие]), которые пишет getMenu
        var YMenu = {
            html: '',
            addItem: function (id, parent, caption, action) {
                var style = parent == -1 ? '' : ' style="padding-left:15px"';
                YMenu.html += action ? '<div' + style + '><a href="#" onclick="' + action.replace(/"/g, '&quot;') + ';return false;">' + caption + '</a></div>'
                                    : '<div' + style + '><b>' + caption + '</b></div>';
            }
        };
        function showmenuNew(e) {
            e = point(e);
            var color = FormMaps.getColor(mapX, mapY).value;
            var res = FormMaps.getMenu(color);
            if (res.error) return false;
            YMenu.html = '';
            eval(res.value);
            var menu = document.getElementById('menu');
            menu.innerHTML = YMenu.html;
            menu.style.left = e.clientX + 'px'; menu.style.top = e.clientY + 'px'; menu.style.display = 'block';
            return false;
        }
        function MakeSettings_Map() {
            var w = window.open('UserSettings.aspx', 'settings', 'width=420,height=300');
            var timer = setInterval(function () {
                if (!w.closed) return;
                clearInterval(timer);
                var p = FormMaps.SetNewPeriod().value.split('|');
                function dmy(s) { return s.substr(6, 2) + '.' + s.substr(4, 2) + '.' + s.substr(0, 4); }
                document.getElementById('usdBegin').value = p[0]; document.getElementById('usdEnd').value = p[1];
                document.getElementById('lbDate').innerHTML = dmy(p[0]) + ' - ' + dmy(p[1]);
            }, 500);
        }
        function OpenFormPlanChart(tip) { window.open('FormMapPlanChart.aspx?tip=' + tip); }
        function OpenFormInpayments(color) { alert('Форма поступлений по району отсутствует в этой программе.'); }
        function OpenFormMonitoring() { alert('Форма мониторинга отсутствует в этой программе.'); }
        document.onclick = function () { document.getElementById('menu').style.display = 'none'; };
    </script>
</head>
<body>
    <form id="Form1" runat="server">
        <h3><asp:Label ID="NameMap" runat="server" /></h3>
        <div>
            <asp:ImageButton ID="imDate" runat="server" AlternateText="Период" ToolTip="Период" ImageUrl="App_Themes/Desktop/button.gif" />
            <asp:Label ID="lbDate" runat="server" />
            <asp:ImageButton ID="btSettings" runat="server" AlternateText="Настройки" ToolTip="Настройки" ImageUrl="App_Themes/Desktop/button.gif" />
            <asp:ImageButton ID="btPlanD" runat="server" AlternateText="План по доходам" ToolTip="План по доходам" ImageUrl="App_Themes/Desktop/button.gif" />
            <asp:ImageButton ID="btPlanR" runat="server" AlternateText="План по расходам" ToolTip="План по расходам" ImageUrl="App_Themes/Desktop/button.gif" />
            <asp:ImageButton ID="btInpayments" runat="server" AlternateText="Поступления" ToolTip="Поступления" ImageUrl="App_Themes/Desktop/button.gif" />
            <asp:ImageButton ID="btMonitoring" runat="server" AlternateText="Мониторинг" ToolTip="Мониторинг" ImageUrl="App_Themes/Desktop/button.gif" />
            <asp:ImageButton ID="btExit" runat="server" AlternateText="Выход" ToolTip="Выход" ImageUrl="App_Themes/Desktop/button.gif" />
        </div>
        <asp:Image ID="MapImg" runat="server" oncontextmenu="return showmenuNew(event);" />
        <div><asp:Label ID="KoordXY" runat="server" /></div>
        <asp:Label ID="Label1" runat="server" />
        <asp:Label ID="Label2" runat="server" />
        <asp:Button ID="Button2" runat="server" Visible="false" />
        <div id="info"></div>
        <div id="menu"></div>
    </form>
</body>
</html>
