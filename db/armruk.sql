-- Таблицы АРМ руководителя и настройки этой установки
CREATE TABLE armNastr(
    ControlPanel int, MainAcc varchar(20), region varchar(100), ShowWeather bit, WeatherInformer varchar(2000),
    ArmForReports varchar(200), BksBase varchar(200), svodBase varchar(100), map_server varchar(200), map_client varchar(200),
    AccState int, Reports int, StorageReports int, PathForStorageReports varchar(200), MapShow int)
INSERT INTO armNastr VALUES (0, '40201810000000000001', 'Примерная область', 1,
    '<div class="weather">Погода: -5 °C, облачно</div>',
    'ARM_REPORTS', '', 'localhost.budget', '/images/map/region.png', '\images\map\region.png',
    1, 1, 1, 'Report/', 1)
GO
-- Дополнительные отчеты: Type 2 - файл отчета на сервере (путь от корня сайта, через /), 3 - ссылка
CREATE TABLE armReportsFromCP(link int, Note varchar(200), Type int, Value varchar(500))
INSERT INTO armReportsFromCP VALUES (1, 'План доходов на 2026 год', 2, 'Report/plan2026.xls'),
    (2, 'Численность населения районов', 2, 'Report/population.xls'),
    (3, 'Портал бюджетной системы', 3, 'budget.example/portal')
GO
-- Цвета районов на карте региона (images/map/region.png): CORR - корреспондент района, SvodCorr - узел свода
CREATE TABLE armColorCorr(COLOR int, CORR int, SvodCorr int, NOTE varchar(200), BASE varchar(100))
INSERT INTO armColorCorr VALUES (10127753, 1, 101, 'Областной центр', 'localhost.budget'), (15119440, 11, 111, 'Северный район', 'localhost.budget'),
    (6592220, 12, 112, 'Западный район', 'localhost.budget'), (7915680, 13, 113, 'Южный район', 'localhost.budget')
GO
-- Столбцы списков документов АРМ: Field - obj_code поля из GET_OBJECT_FIELDS
CREATE TABLE armDocFields(docCode varchar(30), Field varchar(30))
INSERT INTO armDocFields VALUES ('PLAT_PORUCH', 'NUMBER'), ('PLAT_PORUCH', 'DATE'), ('PLAT_PORUCH', 'SUMMA'), ('PLAT_PORUCH', 'RECIPIENT'),
    ('INC_NOTICE', 'NUMBER'), ('INC_NOTICE', 'DATE'), ('INC_NOTICE', 'SUMMA'), ('INC_NOTICE', 'PAYER')
GO
-- Уровни карты для просмотра на iPhone: куски Name.pieces/x<i>y<j>.jpg по 250 точек
CREATE TABLE armMapLevels(Name varchar(200), Width int, Height int, MainMap int)
INSERT INTO armMapLevels VALUES ('images/map/level1', 200, 150, 1), ('images/map/level2', 400, 300, 0)
GO
