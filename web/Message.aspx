<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta http-equiv="Content-Type" content="text/html; charset=utf-8" /><meta name="viewport" content="width=240" /><title>Сообщение</title></head>
<body>
    <p style="color:red">Неправильно введена расчетная дата. Введите дату в виде ДД.ММ.ГГГГ.</p>
    <p><a href="pda.ControlPanel.aspx">Вернуться к контрольной панели</a></p>
</body>
</html>
