// Замена подключаемого модуля электронной подписи браузера (СКЗИ): подписывает текст
// "ключом" пользователя - строкой с контрольной суммой текста. Страницы DocViewEDS вызывают ArmSign.sign(text0).
var ArmSign = {
    sign: function (text) {
        var h = 2166136261;
        for (var i = 0; i < text.length; i++) {
            h ^= text.charCodeAt(i);
            h = (h * 16777619) >>> 0;
        }
        return 'ARMSIGN-' + ('0000000' + h.toString(16)).slice(-8) + '-' + text.length;
    }
};
