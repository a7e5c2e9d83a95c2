-- Таблицы АРМ руководителя и настройки этой установки
CREATE TABLE armNastr(
    ControlPanel int, MainAcc varchar(20), region varchar(100), ShowWeather bit, WeatherInformer varchar(2000),
    ArmForReports varchar(200), BksBase varchar(200), svodBase varchar(100), map_server varchar(200), map_client varchar(200),
    AccState int, Reports int, StorageReports int, PathForStorageReports varchar(200), MapShow int)
INSERT INTO armNastr VALUES (0, '40201810000000000001', 'Примерная область', 1,
    '<div class="weather">Погода: -5 °C, облачно</div>',
    'ARM_REPORTS', '', 'localhost.budget', 'images\map\region.png', '\images\map\region.png',
    1, 1, 1, 'Report/', 1)
GO
CREATE TABLE armReportsFromCP(link int, name varchar(200), type int, path varchar(500))
GO
