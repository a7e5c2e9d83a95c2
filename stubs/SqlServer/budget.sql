-- База бюджетного комплекса для замены SQL Server: пользователи, свойства объектов,
-- документы и процедуры, которые вызывает АРМ руководителя.
CREATE LOGIN ivanov WITH PASSWORD = 'ivanov1'
CREATE LOGIN petrova WITH PASSWORD = 'petrova1'
CREATE LOGIN guest WITH PASSWORD = 'guest1'
GO
-- Объекты комплекса и их свойства (uid 0 - общее значение, иначе - значение пользователя)
CREATE TABLE s_objects(link int identity(1,1) primary key, code varchar(30), name varchar(200), object_type int)
CREATE TABLE obj_props(obj_code varchar(30), prop_code varchar(30), uid int, value varchar(2000))
GO
INSERT INTO s_objects(code, name, object_type) VALUES ('NASTR_RASH_DATE', 'Расчетная дата', 1), ('NASTR_BEGIN_DATE', 'Начало периода', 1),
    ('NASTR_END_DATE', 'Конец периода', 1), ('NASTR_SHOW_DOC_SPISOK', 'Период списка документов', 1), ('NASTR_RASH_CHANGE_DATE', 'Менять дату ежедневно', 1)
INSERT INTO obj_props VALUES ('NASTR_RASH_DATE', 'DATE_VALUE', 0, '20261210'), ('NASTR_BEGIN_DATE', 'DATE_VALUE', 0, '20261101'),
    ('NASTR_END_DATE', 'DATE_VALUE', 0, '20261210'), ('NASTR_SHOW_DOC_SPISOK', 'CASE_VALUE', 0, '1'), ('NASTR_RASH_CHANGE_DATE', 'BIT_VALUE', 0, '0')
GO
CREATE FUNCTION dbo.obj_id(@code varchar(30)) RETURNS int AS
BEGIN
    RETURN (SELECT link FROM s_objects WHERE code = @code)
END
GO
-- @user = 0: значение текущего пользователя, а если его нет - общее; NULL: общее
CREATE FUNCTION dbo.get_val(@obj varchar(30), @prop varchar(30), @user int) RETURNS varchar(2000) AS
BEGIN
    DECLARE @v varchar(2000)
    IF @user = 0
        SELECT @v = value FROM obj_props WHERE obj_code = @obj AND prop_code = @prop AND uid = user_id()
    IF @v IS NULL
        SELECT @v = value FROM obj_props WHERE obj_code = @obj AND prop_code = @prop AND uid = 0
    RETURN @v
END
GO
CREATE PROCEDURE set_val @obj varchar(30), @prop varchar(30), @user int, @value varchar(2000) AS
    DECLARE @uid int
    SET @uid = CASE WHEN @user = 0 THEN user_id() ELSE isnull(@user, 0) END
    DELETE FROM obj_props WHERE obj_code = @obj AND prop_code = @prop AND uid = @uid
    INSERT INTO obj_props VALUES (@obj, @prop, @uid, @value)
GO
-- Счета, корреспонденты, реестр документов
CREATE TABLE s_account(link int primary key, account varchar(20), name varchar(200))
CREATE TABLE s_corr(link int primary key, sname varchar(100), name varchar(250), caccount varchar(20))
CREATE TABLE rem1(link int identity(1,1) primary key, object int, date datetime, number varchar(20), baccount int, bcorr int)
-- Платежные документы: part/row - строка контрольной панели, corr - отправитель, corr3 - получатель, exec = 0 - не прошел контроль
CREATE TABLE pay_docs(link int identity(1,1) primary key, date datetime, number varchar(20), sum_calc decimal(18,2), part int, row int,
    subsidy int, exec int, baccount int, bcorr int, corr int, corr3 int)
-- Выписки (форма 0512884) и сводки (0531775) за день
CREATE TABLE d0512884(link int primary key, s_f_in1 decimal(18,2), s_inctgt decimal(18,2), s_incoth decimal(18,2), s_exp decimal(18,2), s_incu decimal(18,2),
    s_ofr decimal(18,2), s_in decimal(18,2), s_inc decimal(18,2), s_a_exp decimal(18,2), s_out decimal(18,2), s_f_out decimal(18,2))
CREATE TABLE d0531775(link int primary key, g_f_in1 decimal(18,2), g_m_in1 decimal(18,2), g_inc1 decimal(18,2), g_s_inc1 decimal(18,2), g_exp1 decimal(18,2),
    g_s_exp1 decimal(18,2), g_s_lim1 decimal(18,2), g_o_lim1 decimal(18,2), g_f_out1 decimal(18,2), g_m_out1 decimal(18,2))
CREATE TABLE sys_link(RID uniqueidentifier, link int)
GO
INSERT INTO s_objects(code, name, object_type) VALUES ('D0512884', 'Выписка из лицевого счета бюджета (ф.0512884)', 2),
    ('DOCUMENTS_0531775', 'Сводка по кассовым операциям (ф.0531775)', 2)
INSERT INTO s_account VALUES (1, '40201810000000000001', 'Счет бюджета области'), (2, '40201810000000000002', 'Счет бюджета города')
INSERT INTO s_corr VALUES (1, 'Бюджет области', 'Финансовое управление Примерной области', '40201810000000000001'),
    (2, 'УФК по области', 'Управление Федерального казначейства по Примерной области', '40101810000000010001'),
    (3, 'Минфин России', 'Министерство финансов Российской Федерации', '40105810000000010001'),
    (4, 'ООО "Вектор"', 'Общество с ограниченной ответственностью "Вектор"', '40702810400000001234'),
    (5, 'ИФНС по району', 'Инспекция ФНС по Центральному району', '40101810000000010002'),
    (6, 'Больница №1', 'ГБУЗ "Областная больница №1"', '40601810000000000011'),
    (7, 'Школа №5', 'МБОУ "Средняя школа №5"', '40701810000000000025'),
    (8, 'Дорожное управление', 'ГКУ "Управление дорог области"', '40601810000000000031')
GO
-- Платежи и документы дня (кроме выходных) с 01.11.2026 по 10.12.2026; суммы документов считаются из платежей
DECLARE @d datetime, @bal decimal(18,2), @n int, @k int, @j int, @cnt int, @part int, @row int, @doc int, @sum decimal(18,2),
    @inc decimal(18,2), @exp decimal(18,2), @obj0 int, @obj1 int, @num int
SET @obj0 = dbo.obj_id('D0512884')
SET @obj1 = dbo.obj_id('DOCUMENTS_0531775')
SET @d = '20261101'
SET @bal = 152340000.00
SET @num = 1000
WHILE @d <= '20261210'
BEGIN
    IF datepart(weekday, @d) NOT IN (1, 7)
    BEGIN
        SET @n = day(@d) + 31 * month(@d)
        SET @k = 1
        WHILE @k <= 5
        BEGIN
            SET @part = CASE WHEN @k = 5 THEN 2 ELSE 1 END
            SET @row = CASE WHEN @k = 5 THEN 1 ELSE @k END
            SET @cnt = 1 + (@n + @k) % 3
            SET @j = 1
            WHILE @j <= @cnt
            BEGIN
                SET @num = @num + 1
                SET @sum = ((@n * 7919 + @k * 104729 + @j * 1299709) % 9000 + 1000) * 1000 + ((@n * 13 + @j * 7) % 100) / 100.0
                INSERT INTO pay_docs(date, number, sum_calc, part, row, subsidy, exec, baccount, bcorr, corr, corr3)
                VALUES (@d, convert(varchar, @num), @sum, @part, @row, @j % 2, CASE WHEN @j = 3 AND @n % 2 = 0 THEN 0 ELSE 1 END, 1, 1,
                    CASE WHEN @row = 3 THEN 1 ELSE 2 + (@n + @j) % 4 END, CASE WHEN @row = 3 THEN 6 + (@n + @j) % 3 ELSE 1 END)
                SET @j = @j + 1
            END
            SET @k = @k + 1
        END
        SELECT @inc = isnull(sum(sum_calc), 0) FROM pay_docs WHERE date = @d AND exec = 1 AND part = 1 AND row IN (1, 2, 4)
        SELECT @exp = isnull(sum(sum_calc), 0) FROM pay_docs WHERE date = @d AND exec = 1 AND part = 1 AND row = 3
        INSERT INTO rem1(object, date, number, baccount, bcorr) VALUES (@obj0, @d, convert(varchar, @n), 1, 1)
        SET @doc = @@IDENTITY
        INSERT INTO d0512884 SELECT @doc, @bal,
            isnull(sum(CASE WHEN part = 1 AND row = 1 THEN sum_calc END), 0), isnull(sum(CASE WHEN part = 1 AND row = 2 THEN sum_calc END), 0),
            isnull(sum(CASE WHEN part = 1 AND row = 3 THEN sum_calc END), 0), isnull(sum(CASE WHEN part = 1 AND row = 4 THEN sum_calc END), 0),
            isnull(sum(CASE WHEN part = 2 THEN sum_calc END), 0), @bal, @inc, @exp, @bal + @inc - @exp, @bal + @inc - @exp
        FROM pay_docs WHERE date = @d AND exec = 1
        INSERT INTO rem1(object, date, number, baccount, bcorr) VALUES (@obj1, @d, convert(varchar, @n), 1, 1)
        SET @doc = @@IDENTITY
        INSERT INTO d0531775 SELECT @doc, @bal, @bal, @inc,
            isnull(sum(CASE WHEN part = 1 AND row = 1 THEN sum_calc END), 0), @exp,
            isnull(sum(CASE WHEN part = 1 AND row = 3 AND subsidy = 1 THEN sum_calc END), 0),
            isnull(sum(CASE WHEN part = 2 AND subsidy = 1 THEN sum_calc END), 0), isnull(sum(CASE WHEN part = 2 AND subsidy = 0 THEN sum_calc END), 0),
            @bal + @inc - @exp, @bal + @inc - @exp
        FROM pay_docs WHERE date = @d AND exec = 1
        SET @bal = @bal + @inc - @exp
    END
    SET @d = dateadd(day, 1, @d)
END
GO
-- Список выписок с дополнительным условием @cWhere_Add (псевдоним R1) или одна выписка (@nMode = 1)
CREATE PROCEDURE D0512884_SELECT @cWhere_Add varchar(2000) = '', @nMode int = 0, @nLink int = 0 AS
    IF @nMode = 1
    BEGIN
        SELECT R1.link, R1.date, R1.number, R1.baccount, R1.bcorr, D.* FROM rem1 R1 JOIN d0512884 D ON D.link = R1.link WHERE R1.link = @nLink
        RETURN
    END
    DECLARE @sql varchar(4000)
    SET @sql = 'SELECT R1.link, R1.date, R1.number, R1.baccount, R1.bcorr FROM rem1 R1 WHERE R1.object = ' + convert(varchar, dbo.obj_id('D0512884'))
    IF isnull(@cWhere_Add, '') <> ''
        SET @sql = @sql + ' AND ' + @cWhere_Add
    EXEC (@sql + ' ORDER BY R1.date')
GO
-- Список документов вида @cObjCode (с @RID - только документы из sys_link)
CREATE PROCEDURE LIST @cObjCode varchar(30), @RID uniqueidentifier = NULL AS
    IF @cObjCode = 'DOCUMENTS_0531775'
        SELECT R.link, R.date, R.number, R.baccount, R.bcorr FROM rem1 R
        WHERE R.object = dbo.obj_id(@cObjCode) AND (@RID IS NULL OR R.link IN (SELECT link FROM sys_link WHERE RID = @RID))
        ORDER BY R.date
    ELSE IF @cObjCode = 'PLAT_PORUCH'
        SELECT P.link, P.number AS NUMBER, P.date AS DATE, P.sum_calc AS SUMMA, C.sname AS RECIPIENT, P.exec FROM pay_docs P JOIN s_corr C ON C.link = P.corr3
        WHERE P.part = 1 AND P.row = 3 ORDER BY P.date DESC, P.number
    ELSE IF @cObjCode = 'INC_NOTICE'
        SELECT P.link, P.number AS NUMBER, P.date AS DATE, P.sum_calc AS SUMMA, C.sname AS PAYER FROM pay_docs P JOIN s_corr C ON C.link = P.corr
        WHERE P.part = 1 AND P.row <> 3 ORDER BY P.date DESC, P.number
    ELSE IF @cObjCode = 'DOCUMENTS_ACCSTATE'
        SELECT link, name FROM acc_kinds ORDER BY link
    ELSE
        RAISERROR('Неизвестный вид документов', 16, 1)
GO
CREATE PROCEDURE EDIT @Link int, @ObjCode varchar(30) AS
    IF @ObjCode = 'DOCUMENTS_0531775'
        SELECT R.link, R.date, R.number, R.baccount, R.bcorr, D.* FROM rem1 R JOIN d0531775 D ON D.link = R.link WHERE R.link = @Link
GO
-- Каталоги отчетов (ARM_REPORTS - корень, заданный в armNastr.ArmForReports)
-- узел: каталог (object и object_var пусты), вариант отчета (object_var) или список документов (object, node_type = NODE_DOC_ARM)
CREATE TABLE gate(link int primary key, code varchar(30), name varchar(200), object int, object_var int, node_type varchar(30))
CREATE TABLE t_gate(parent_id int, child_id int)
GO
INSERT INTO gate VALUES (1, 'ARM_REPORTS', 'Отчеты АРМ руководителя', NULL, NULL, NULL), (2, 'ARM_REP_EXEC', 'Исполнение бюджета', NULL, NULL, NULL),
    (3, 'ARM_REP_DOCS', 'Документы', NULL, NULL, NULL)
INSERT INTO t_gate VALUES (1, 2), (1, 3)
GO
CREATE PROCEDURE sys_link_delete @RID uniqueidentifier AS
    DELETE FROM sys_link WHERE RID = @RID
GO
-- Платежные документы за строкой контрольной панели (часть, строка) на дату
CREATE PROCEDURE D0512884_SELECT_DOCS @dDate datetime, @nBaccount int, @nBCorr int, @nPart int, @nRow int, @nLink int = 0 AS
    SELECT P.exec, P.number AS NUMBER, P.date AS DATE, P.sum_calc AS SUM_CALC, C.sname AS corr_sname, C.caccount AS CACCOUNT,
        C3.sname AS CORR3_SNAME, C3.caccount AS CACCOUNT3
    FROM pay_docs P JOIN s_corr C ON C.link = P.corr JOIN s_corr C3 ON C3.link = P.corr3
    WHERE P.date = @dDate AND P.baccount = @nBaccount AND (@nBCorr = 0 OR P.bcorr = @nBCorr) AND (@nLink = 0 OR P.link = @nLink)
      AND ((@nPart IN (1, 2) AND P.part = @nPart AND P.row = @nRow)
        OR (@nPart = 3 AND @nRow = 2 AND P.part = 1 AND P.row IN (1, 2, 4))
        OR (@nPart = 3 AND @nRow = 3 AND P.part = 1 AND P.row = 3))
    ORDER BY P.number
GO
CREATE PROCEDURE D0531775_SELECT_DOCS @dDate datetime, @nBaccount int, @nBCorr int, @nPart int, @nRow int, @nLink int = 0 AS
    SELECT P.exec, P.number AS NUMBER, P.date AS DATE, P.sum_calc AS SUM_CALC, C.sname AS corr1_n_ex, C.caccount AS CACCOUNT,
        C3.sname AS CORR3_SNAME, C3.caccount AS CACCOUNT3
    FROM pay_docs P JOIN s_corr C ON C.link = P.corr JOIN s_corr C3 ON C3.link = P.corr3
    WHERE P.date = @dDate AND P.baccount = @nBaccount AND (@nBCorr = 0 OR P.bcorr = @nBCorr) AND (@nLink = 0 OR P.link = @nLink)
      AND ((@nPart = 1 AND @nRow = 1 AND P.part = 1 AND P.row IN (1, 2, 4))
        OR (@nPart = 1 AND @nRow = 2 AND P.part = 1 AND P.row = 1)
        OR (@nPart = 1 AND @nRow = 3 AND P.part = 1 AND P.row = 3)
        OR (@nPart = 1 AND @nRow = 4 AND P.part = 1 AND P.row = 3 AND P.subsidy = 1)
        OR (@nPart = 2 AND P.part = 2 AND P.subsidy = 2 - @nRow))
    ORDER BY P.number
GO
-- Отчеты: варианты (SQUERY_USER_VARIANT) и их отчеты (link_self), значения свойств вариантов
INSERT INTO s_objects(code, name, object_type) VALUES ('SQUERY_USER_VARIANT', 'Вариант отчета', 3), ('SQUERY_REPORT', 'Шаблон отчета', 3),
    ('QUERY_REPORT', 'Шаблон запроса', 3), ('SQUERY_TEXT', 'Текст запроса', 3),
    ('REP_DAY_EXEC', 'Исполнение бюджета за день', 4), ('REP_CHART_INC', 'Диаграмма поступлений за неделю', 4)
CREATE TABLE object_var(link int primary key, name varchar(200), object int, link_self int)
CREATE TABLE object_var_values(link_up int, property int, value varchar(4000))
CREATE TABLE print_nastr(obj varchar(30), nastr varchar(50), value varchar(200), note varchar(200))
CREATE TABLE shabl(name varchar(100), row int, col int, value varchar(500))
GO
INSERT INTO object_var VALUES (101, 'Исполнение бюджета за день', dbo.obj_id('SQUERY_USER_VARIANT'), 201),
    (102, 'Диаграмма поступлений за неделю', dbo.obj_id('SQUERY_USER_VARIANT'), 202),
    (201, 'Исполнение бюджета за день', dbo.obj_id('REP_DAY_EXEC'), 201), (202, 'Диаграмма поступлений', dbo.obj_id('REP_CHART_INC'), 202)
INSERT INTO gate VALUES (4, 'ARM_REP_DAY', 'Исполнение бюджета за день', NULL, 101, NULL), (5, 'ARM_REP_CHART', 'Диаграмма поступлений за неделю', NULL, 102, NULL)
INSERT INTO t_gate VALUES (2, 4), (2, 5)
-- шаблон печати отчета: формула имени (настройка @FORM варианта), файл шаблона - в каталоге отчетов
INSERT INTO object_var_values VALUES (201, dbo.obj_id('SQUERY_REPORT'), '"rep_" + @FORM')
INSERT INTO print_nastr VALUES ('101', '@FORM', '"day"', 'Вид отчета'), ('101', 'TITLE', 'Исполнение бюджета', 'Заголовок')
INSERT INTO object_var_values VALUES (101, dbo.obj_id('SQUERY_TEXT'),
    'SELECT CASE WHEN part = 2 THEN ''Операции со средствами (ОФР)'' WHEN row = 1 THEN ''Доходы (субсидии и субвенции)'' WHEN row = 2 THEN ''Иные поступления''
        WHEN row = 3 THEN ''Выплаты'' ELSE ''Неклассифицированные поступления'' END AS NAME, count(*) AS CNT, sum(sum_calc) AS SUMMA
     FROM pay_docs WHERE date = @dDate AND exec = 1 GROUP BY part, row ORDER BY part, row')
INSERT INTO object_var_values VALUES (102, dbo.obj_id('SQUERY_TEXT'),
    'SELECT ''ColumnChart'' AS TYPE_D, ''Поступления за неделю по '' + convert(varchar, @dDate, 104) AS TITLE_D, ''3'' AS TYPE_IZM, 60 AS SIZE_D,
        convert(varchar, date, 104) AS DAY, sum(CASE WHEN row = 1 THEN sum_calc ELSE 0 END) AS [Субсидии и субвенции],
        sum(CASE WHEN row = 2 THEN sum_calc ELSE 0 END) AS [Иные поступления], sum(CASE WHEN row = 4 THEN sum_calc ELSE 0 END) AS [Неклассифицированные],
        sum(CASE WHEN row = 5 THEN sum_calc ELSE 0 END) AS [Возвраты]
     FROM pay_docs WHERE date BETWEEN dateadd(day, -6, @dDate) AND @dDate AND exec = 1 AND part = 1 AND row <> 3 GROUP BY date ORDER BY date')
GO
CREATE PROCEDURE g_adm_change_property @obj varchar(30), @prop varchar(30), @value varchar(2000), @uid int AS
    DELETE FROM obj_props WHERE obj_code = @obj AND prop_code = @prop AND uid = @uid
    INSERT INTO obj_props VALUES (@obj, @prop, @uid, @value)
GO
-- Строки отчета по варианту @nVar; @cParams - присваивания параметров запроса ("@dDate='20261204'")
CREATE PROCEDURE m_exec_squery_var @nVar int, @cGroup varchar(100) = '', @cFilter varchar(100) = '', @cParams varchar(1000) = '' AS
    DECLARE @sql varchar(4000)
    SELECT @sql = value FROM object_var_values WHERE link_up = @nVar AND property = dbo.obj_id('SQUERY_TEXT')
    IF @sql IS NULL
        RAISERROR('Вариант отчета не найден', 16, 1)
    EXEC ('DECLARE @dDate datetime SET ' + @cParams + ' ' + @sql)
GO
CREATE PROCEDURE m_get_print_nastr @nVar int = NULL, @cObj varchar(30) = NULL AS
    SELECT nastr, value, note FROM print_nastr WHERE obj = isnull(@cObj, convert(varchar, @nVar))
GO
-- Шаблон печати как набор ячеек; если в базе его нет - набора нет (шаблон берется из файла)
CREATE PROCEDURE m_get_shabl_prop @cName varchar(100) AS
    IF EXISTS (SELECT * FROM shabl WHERE name = @cName)
        SELECT row AS ROW, col AS COL, value AS VALUE FROM shabl WHERE name = @cName ORDER BY row, col
GO
-- Документы: платежные поручения (выплаты) и уведомления о поступлениях (доходы) из платежей
INSERT INTO s_objects(code, name, object_type) VALUES ('PLAT_PORUCH', 'Платежные поручения', 2), ('INC_NOTICE', 'Уведомления о поступлениях', 2)
INSERT INTO gate VALUES (6, 'ARM_DOC_PLAT', 'Платежные поручения', dbo.obj_id('PLAT_PORUCH'), NULL, 'NODE_DOC_ARM'),
    (7, 'ARM_DOC_INC', 'Уведомления о поступлениях', dbo.obj_id('INC_NOTICE'), NULL, 'NODE_DOC_ARM')
INSERT INTO t_gate VALUES (3, 6), (3, 7)
CREATE TABLE obj_fields(obj varchar(30), obj_code varchar(30), title varchar(100), visible int, orders int, field_data varchar(30))
INSERT INTO obj_fields VALUES ('PLAT_PORUCH', 'DATE', 'Дата', 1, 2, 'DATE'), ('PLAT_PORUCH', 'NUMBER', 'Номер', 1, 1, 'NUMBER'),
    ('PLAT_PORUCH', 'SUMMA', 'Сумма', 1, 3, 'SUMMA'), ('PLAT_PORUCH', 'RECIPIENT', 'Получатель', 1, 4, 'RECIPIENT'), ('PLAT_PORUCH', 'EXEC', 'Исполнен', 1, 5, 'exec'),
    ('INC_NOTICE', 'NUMBER', 'Номер', 1, 1, 'NUMBER'), ('INC_NOTICE', 'DATE', 'Дата', 1, 2, 'DATE'), ('INC_NOTICE', 'SUMMA', 'Сумма', 1, 3, 'SUMMA'),
    ('INC_NOTICE', 'PAYER', 'Плательщик', 1, 4, 'PAYER')
-- печать: PLAT_PORUCH - новым способом (SQL_PRINT), INC_NOTICE - старым (PRINT_SELECT_RECORDS_SQL со временной таблицей)
INSERT INTO obj_props VALUES ('PLAT_PORUCH', 'SQL_PRINT', 0, 'exec PRINT_PLAT @RID = @RID'), ('PLAT_PORUCH', 'NASTR_XL_SHABLON', 0, 'plat_poruch'),
    ('INC_NOTICE', 'PRINT_SELECT_RECORDS_SQL', 0, 'SELECT P.number AS NUMBER, P.date AS DATE, P.sum_calc AS SUMMA, C.name AS PAYER, C.caccount AS PAYER_ACC
        FROM [m.TempTable] T JOIN pay_docs P ON P.link = T.link JOIN s_corr C ON C.link = P.corr ORDER BY T.REC_ORDER'),
    ('INC_NOTICE', 'NASTR_XL_SHABLON', 0, 'inc_notice.xlt')
INSERT INTO shabl VALUES ('plat_poruch.xlt', 1, 1, 'ПЛАТЕЖНОЕ ПОРУЧЕНИЕ № [NUMBER]'), ('plat_poruch.xlt', 1, 2, 'от [DATE]'),
    ('plat_poruch.xlt', 2, 1, 'Плательщик'), ('plat_poruch.xlt', 2, 2, '[PAYER], счет [PAYER_ACC]'),
    ('plat_poruch.xlt', 3, 1, 'Получатель'), ('plat_poruch.xlt', 3, 2, '[RECIPIENT], счет [RECIPIENT_ACC]'),
    ('plat_poruch.xlt', 4, 1, 'Сумма'), ('plat_poruch.xlt', 4, 2, '[SUMMA] руб.'),
    ('inc_notice.xlt', 1, 1, 'УВЕДОМЛЕНИЕ О ПОСТУПЛЕНИИ № [NUMBER]'), ('inc_notice.xlt', 1, 2, 'от [DATE]'),
    ('inc_notice.xlt', 2, 1, 'Плательщик'), ('inc_notice.xlt', 2, 2, '[PAYER], счет [PAYER_ACC]'), ('inc_notice.xlt', 3, 1, 'Сумма'), ('inc_notice.xlt', 3, 2, '[SUMMA] руб.')
-- Маршрут подписи документов: уровень, пользователь, который на нем подписывает, название подписи
CREATE TABLE sign_route(doc_code varchar(30), level int, uid int, name varchar(200))
INSERT INTO sign_route VALUES ('PLAT_PORUCH', 1, 5, 'Первая подпись: руководитель'), ('PLAT_PORUCH', 2, 6, 'Вторая подпись: главный бухгалтер')
-- Подписи документов
CREATE TABLE doc_signs(link int identity(1,1) primary key, doc_code varchar(30), doc_link int, sign_date datetime, uid int, subject varchar(200),
    reason varchar(500), signature text, check_sig varchar(4), check_cert varchar(4))
GO
INSERT INTO doc_signs(doc_code, doc_link, sign_date, uid, subject, reason, signature, check_sig, check_cert)
    SELECT 'PLAT_PORUCH', link, dateadd(hour, 10, date), 6, 'petrova', 'Согласовано главным бухгалтером', 'ARMSIGN-' + number, 'OK', 'OK'
    FROM pay_docs WHERE part = 1 AND row = 3 AND date >= '20261201'
INSERT INTO doc_signs(doc_code, doc_link, sign_date, uid, subject, reason, signature, check_sig, check_cert)
    SELECT 'PLAT_PORUCH', link, dateadd(hour, 11, date), 5, 'ivanov', 'Подпись с истекшим сертификатом', 'ARMSIGN-' + number, 'OK', 'FAIL'
    FROM pay_docs WHERE part = 1 AND row = 3 AND date = '20261202'
GO
CREATE PROCEDURE GET_OBJECT_FIELDS @cObj varchar(30) AS
    SELECT obj_code, title, visible, orders, field_data FROM obj_fields WHERE obj = @cObj ORDER BY orders
GO
CREATE PROCEDURE PRINT_PLAT @RID uniqueidentifier AS
    SELECT P.number AS NUMBER, P.date AS DATE, P.sum_calc AS SUMMA, C.name AS PAYER, C.caccount AS PAYER_ACC, C3.name AS RECIPIENT, C3.caccount AS RECIPIENT_ACC
    FROM sys_link L JOIN pay_docs P ON P.link = L.link JOIN s_corr C ON C.link = P.corr JOIN s_corr C3 ON C3.link = P.corr3
    WHERE L.RID = @RID
    DELETE FROM sys_link WHERE RID = @RID
GO
CREATE PROCEDURE doc_select @cObjCode varchar(30), @nLink int AS
    SELECT P.link, P.number AS NUMBER, P.date AS DATE, P.sum_calc AS SUMMA FROM pay_docs P WHERE P.link = @nLink
GO
-- Текст для подписи документов из sys_link
CREATE PROCEDURE SIGNGETTEXT @ObjCode varchar(30), @RID uniqueidentifier, @Mode varchar(10) = 'SIGN' AS
    SELECT P.link, (SELECT name FROM s_objects WHERE code = @ObjCode) + ' №' + P.number + ' от ' + convert(varchar, P.date, 104) + ', сумма ' +
        convert(varchar, P.sum_calc) + ' руб., ' + C.sname + ' -> ' + C3.sname AS text
    FROM sys_link L JOIN pay_docs P ON P.link = L.link JOIN s_corr C ON C.link = P.corr JOIN s_corr C3 ON C3.link = P.corr3
    WHERE L.RID = @RID
    DELETE FROM sys_link WHERE RID = @RID
GO
-- Сохранить подписи из временной таблицы @cTableLinks (link, signature)
CREATE PROCEDURE web_sign_DocsSign @cDocCode varchar(30), @cTableLinks varchar(100), @xmlLinks text = NULL AS
    EXEC ('INSERT INTO doc_signs(doc_code, doc_link, sign_date, uid, subject, reason, signature, check_sig, check_cert) SELECT ''' + @cDocCode +
        ''', link, getdate(), user_id(), suser_sname(), ''Подписано в АРМ руководителя'', signature, ''OK'', ''OK'' FROM ' + @cTableLinks)
GO
-- Сведения о подписях документов из @cTable в таблицу @cInto вызывающего: сделанные подписи (уровень 0 - подписавший
-- не на маршруте), затем еще не подписанные уровни маршрута со статусом UNKNOWN, без подписавшего (0) и с пустой датой
-- (1900-01-01): страница заменяет NULL пустой строкой, а это возможно только в текстовых столбцах
CREATE PROCEDURE Signature_Info @cObjCode varchar(30), @cTable varchar(100), @cInto varchar(100) AS
    EXEC ('INSERT INTO ' + @cInto + ' (id, doc_link, level, date, users, CheckSignature, CheckSignatureStatus, FindCertificate, FindCertificateStatus, [Check], REASON, Subject, SubjectName)
        SELECT S.link, S.doc_link, isnull(R.level, 0), S.sign_date, S.uid, S.check_sig, '''', S.check_cert,
            CASE WHEN S.check_cert = ''OK'' THEN '''' ELSE ''Сертификат недействителен'' END,
            CASE WHEN S.check_sig = ''OK'' AND S.check_cert = ''OK'' THEN ''OK'' ELSE ''FAIL'' END, S.reason, S.subject, S.subject
        FROM doc_signs S LEFT JOIN sign_route R ON R.doc_code = S.doc_code AND R.uid = S.uid
        WHERE S.doc_code = ''' + @cObjCode + ''' AND S.doc_link IN (SELECT link FROM ' + @cTable + ') ORDER BY S.sign_date
        INSERT INTO ' + @cInto + ' (id, doc_link, level, date, users, CheckSignature, [Check], REASON)
        SELECT 0, T.link, R.level, convert(datetime, ''''), 0, '''', ''UNKNOWN'', R.name FROM ' + @cTable + ' T JOIN sign_route R ON R.doc_code = ''' + @cObjCode + '''
        WHERE NOT EXISTS (SELECT * FROM doc_signs S WHERE S.doc_code = R.doc_code AND S.doc_link = T.link AND S.uid = R.uid) ORDER BY R.level')
GO
-- Состояние счетов: виды ведомостей, лицевые счета учреждений и администраторов доходов
CREATE TABLE acc_kinds(link int primary key, name varchar(200))
CREATE TABLE acc_dict(link int identity(1,1) primary key, kind int, caccount varchar(20), corr int, baccount int, state int, inn varchar(12))
CREATE TABLE Sys_Control_Corr_Acc(RID uniqueidentifier, account int, baccount int, corr int)
GO
INSERT INTO acc_kinds VALUES (301, 'Лицевые счета получателей бюджетных средств'), (302, 'Лицевые счета администраторов доходов')
DECLARE @i int
SET @i = 20
WHILE @i < 44
BEGIN
    INSERT INTO s_corr VALUES (@i, 'Учреждение №' + convert(varchar, @i), 'Государственное учреждение №' + convert(varchar, @i), '4060181000000000' + convert(varchar, 1000 + @i))
    SET @i = @i + 1
END
INSERT INTO acc_dict(kind, caccount, corr, baccount, state, inn)
    SELECT 301, CASE WHEN link < 32 THEN '03201' ELSE '03202' END + right('000000' + convert(varchar, link * 37), 6), link, 1, 1, '77' + convert(varchar, 10000000 + link)
    FROM s_corr WHERE link IN (6, 7, 8) OR link >= 20
INSERT INTO acc_dict(kind, caccount, corr, baccount, state, inn)
    SELECT 302, '04101' + right('000000' + convert(varchar, link * 41), 6), link, 1, 1, '77' + convert(varchar, 20000000 + link) FROM s_corr WHERE link BETWEEN 2 AND 5
GO
-- Справочник счетов ведомости @varn
CREATE PROCEDURE dict_state_list @varn int AS
    SELECT A.caccount AS CACCOUNT, C.sname AS CORR_SNAME, A.inn AS CCORR, A.link AS ACCOUNT, A.baccount AS BACCOUNT, A.corr AS CORR
    FROM acc_dict A JOIN s_corr C ON C.link = A.corr WHERE A.kind = @varn ORDER BY A.caccount
GO
-- Выбранный счет @nLink с условием @cWhere (a - счет, c - корреспондент, t - строка справочника)
CREATE PROCEDURE Select_Dict_Account @nMode int = 0, @nLink int, @cCode varchar(30) = NULL, @cSearch varchar(100) = '', @cFields varchar(1000) = '',
    @cFrom varchar(2000) = '', @cWhere varchar(1000) = '', @cInto varchar(100) = '', @GroupAccount int = 0, @SumKindCode varchar(30) = NULL AS
    EXEC ('SELECT a.caccount AS CACCOUNT, a.baccount AS BACCOUNT, a.link AS ACCOUNT, c.link AS CORR, c.sname AS CORR_SNAME
        FROM acc_dict a JOIN s_corr c ON c.link = a.corr JOIN acc_dict t ON t.link = a.link WHERE a.link = ' + convert(varchar, @nLink) +
        CASE WHEN isnull(@cWhere, '') <> '' THEN ' AND ' + @cWhere ELSE '' END)
GO
-- Ведомость: с @RID - остатки и обороты счетов из Sys_Control_Corr_Acc по дням до @cEndDate; без @RID - поля ведомости @nLink
CREATE PROCEDURE AccStateShow @RID uniqueidentifier = NULL, @nLink int, @cEndDate datetime = NULL AS
    IF @RID IS NULL
    BEGIN
        SELECT 'checked' AS field_data, '' AS title, '' AS input_mask
        UNION ALL SELECT 'DATE', 'Дата', ''
        UNION ALL SELECT 'IN_SALDO', 'Входящий остаток', '#,0.00'
        UNION ALL SELECT 'DEBIT', 'Списано', '#,0.00'
        UNION ALL SELECT 'CREDIT', 'Поступило', '#,0.00'
        UNION ALL SELECT 'OUT_SALDO', 'Исходящий остаток', '#,0.00'
        SELECT link, name FROM acc_kinds WHERE link = @nLink
        RETURN
    END
    SELECT 0 AS checked, convert(varchar, D.date, 104) AS DATE,
        (SELECT isnull(sum(CASE WHEN P.corr3 = S.corr THEN P.sum_calc ELSE -P.sum_calc END), 0) FROM pay_docs P
            WHERE P.exec = 1 AND (P.corr = S.corr OR P.corr3 = S.corr) AND P.date < D.date) AS IN_SALDO,
        sum(CASE WHEN D.corr = S.corr THEN D.sum_calc ELSE 0 END) AS DEBIT,
        sum(CASE WHEN D.corr3 = S.corr THEN D.sum_calc ELSE 0 END) AS CREDIT,
        (SELECT isnull(sum(CASE WHEN P.corr3 = S.corr THEN P.sum_calc ELSE -P.sum_calc END), 0) FROM pay_docs P
            WHERE P.exec = 1 AND (P.corr = S.corr OR P.corr3 = S.corr) AND P.date <= D.date) AS OUT_SALDO
    FROM Sys_Control_Corr_Acc S JOIN pay_docs D ON (D.corr = S.corr OR D.corr3 = S.corr) AND D.exec = 1 AND D.date <= @cEndDate
    WHERE S.RID = @RID GROUP BY D.date, S.corr ORDER BY D.date
GO
-- Корреспондент (бюджет) пользователя
CREATE FUNCTION corr_user_data() RETURNS TABLE AS RETURN
    (SELECT C.link AS CORR, C.sname AS CORR_SNAME FROM s_corr C WHERE C.link = 1)
GO
-- Карта региона: свойства объекта карты, меню районов, исполнение бюджетов районов
INSERT INTO s_objects(code, name, object_type) VALUES ('MAP_1', 'Карта региона', 5), ('DICTIONARY_COLOR_IMNS', 'Цвет района на карте', 5),
    ('REFERENCE_BASE', 'База данных района', 5)
INSERT INTO obj_props VALUES ('MAP_1', 'DICTIONARY', 0, 'DICTIONARY_COLOR_IMNS'), ('MAP_1', 'FIELD_DATA', 0, 'COLOR'),
    ('MAP_1', 'SELECT_RECORDS_METHOD_SQL', 0, 'VJ_REPORT_DRAMEVIA'), ('MAP_1', 'CLOSE_CODE', 0, 'MAP_CLOSE')
-- корреспонденты районов и свода (узлы 101, 111-113 - районы в своде)
INSERT INTO s_corr VALUES (11, 'Северный район', 'Бюджет Северного района', '40204810000000000011'), (12, 'Западный район', 'Бюджет Западного района', '40204810000000000012'),
    (13, 'Южный район', 'Бюджет Южного района', '40204810000000000013'), (101, 'Консолидированный бюджет', 'Консолидированный бюджет области', ''),
    (111, 'Свод: Северный район', '', ''), (112, 'Свод: Западный район', '', ''), (113, 'Свод: Южный район', '', '')
CREATE TABLE s_corr_app(link_up int, object int, value varchar(100), orders int)
INSERT INTO s_corr_app VALUES (101, dbo.obj_id('DICTIONARY_COLOR_IMNS'), '10127753', 1), (111, dbo.obj_id('DICTIONARY_COLOR_IMNS'), '15119440', 1),
    (112, dbo.obj_id('DICTIONARY_COLOR_IMNS'), '6592220', 1), (113, dbo.obj_id('DICTIONARY_COLOR_IMNS'), '7915680', 1),
    (111, dbo.obj_id('REFERENCE_BASE'), 'budget', 1)
-- годовой план и операции бюджетов районов (kind 0 - доходы, 1 - расходы); консолидированный бюджет - corr 1
CREATE TABLE region_plan(corr int, kind int, plan decimal(18,2))
CREATE TABLE region_exec(corr int, kind int, date datetime, summa decimal(18,2))
CREATE TABLE map_menu(link int, note varchar(200), type int, value varchar(300), path varchar(300), topItem int)
GO
INSERT INTO region_plan VALUES (1, 0, 9800000000), (1, 1, 10400000000), (11, 0, 820000000), (11, 1, 860000000),
    (12, 0, 640000000), (12, 1, 700000000), (13, 0, 910000000), (13, 1, 930000000)
DECLARE @d datetime, @n int
SET @d = '20260112'
WHILE @d <= '20261210'
BEGIN
    SET @n = datepart(dayofyear, @d)
    IF datepart(weekday, @d) = 4
    BEGIN
        INSERT INTO region_exec SELECT corr, kind, @d, plan / 52 * (60 + (@n * 7 + corr * 13 + kind * 29) % 45) / 100 FROM region_plan WHERE corr <> 1
        INSERT INTO region_exec SELECT 1, kind, @d, sum(summa) * 5 FROM region_exec WHERE date = @d GROUP BY kind
    END
    SET @d = dateadd(day, 1, @d)
END
-- меню района: 0 - раздел, 1 - отчет района (файл по настройке NASTR_ADE_POSTPROCESS), 2 - файл справочника, 3 - ссылка
INSERT INTO map_menu VALUES (1, 'Отчеты района', 0, NULL, '', NULL), (2, 'Исполнение бюджета района', 1, NULL, 'isp_raion.xls', NULL),
    (3, 'План доходов на 2026 год', 2, NULL, 'Report/plan2026.xls', NULL), (4, 'Портал района', 3, 'http://budget.example/raion', '', NULL),
    (5, 'Численность населения', 2, NULL, 'Report/population.xls', 1), (6, 'Сайт администрации', 3, NULL, 'http://budget.example/adm', 1)
GO
CREATE PROCEDURE armmenuget @uid int, @color int AS
    SELECT link AS Link, note AS Note, type, value, path FROM map_menu WHERE topItem IS NULL ORDER BY link
    SELECT link AS Link, note AS Note, type, value, path, topItem FROM map_menu WHERE topItem IS NOT NULL ORDER BY link
GO
-- План, исполнение и процент по доходам (строка 1) и расходам (строка 2) бюджета района с цветом @cColor на дату
CREATE PROCEDURE VJ_REPORT_SAHALIN @cColor int, @date datetime, @mode int = 0 AS
    SELECT CASE WHEN P.kind = 0 THEN 'Доходы' ELSE 'Расходы' END AS NAME, P.plan AS PLAN,
        convert(decimal(18,2), isnull((SELECT sum(E.summa) FROM region_exec E WHERE E.corr = P.corr AND E.kind = P.kind AND E.date <= @date), 0)) AS ISP,
        convert(decimal(18,1), isnull((SELECT sum(E.summa) FROM region_exec E WHERE E.corr = P.corr AND E.kind = P.kind AND E.date <= @date), 0) * 100 / P.plan) AS PROC
    FROM region_plan P WHERE P.corr = (SELECT CORR FROM armColorCorr WHERE COLOR = @cColor) ORDER BY P.kind
GO
-- Сведения о бюджете района (@corr, @mode = 1 - консолидированный) на дату для таблицы карты
CREATE PROCEDURE VJ_REPORT_DRAMEVIA @corr int, @date datetime, @mode int = 0 AS
    SELECT 'Бюджет' AS NAME, NULL AS PLAN, NULL AS ISP, NULL AS PROC, 4 AS COLOR, NULL AS DATE
    UNION ALL
    SELECT CASE WHEN P.kind = 0 THEN '  Доходы' ELSE '  Расходы' END, P.plan,
        isnull((SELECT sum(E.summa) FROM region_exec E WHERE E.corr = P.corr AND E.kind = P.kind AND E.date <= @date), 0),
        isnull((SELECT sum(E.summa) FROM region_exec E WHERE E.corr = P.corr AND E.kind = P.kind AND E.date <= @date), 0) * 100 / P.plan, P.kind + 1, @date
    FROM region_plan P WHERE P.corr = CASE WHEN @mode = 1 THEN 1 ELSE @corr END
GO
-- Информация о районе (узел свода @varKSiLinkTree) за период: строки текста
CREATE PROCEDURE RO_WEB_GET_MAP_INFO @varKSiLinkTree int, @varKSdBegindate datetime, @varKSdEndDate datetime AS
    DECLARE @corr int, @name varchar(200)
    SELECT @corr = CORR, @name = NOTE FROM armColorCorr WHERE SvodCorr = @varKSiLinkTree
    SELECT @name + ' (' + convert(varchar, @varKSdBegindate, 104) + ' - ' + convert(varchar, @varKSdEndDate, 104) + ')' AS info
    UNION ALL
    SELECT CASE WHEN P.kind = 0 THEN 'Доходы' ELSE 'Расходы' END + ': план ' + convert(varchar, P.plan) + ', исполнено ' +
        convert(varchar, isnull((SELECT sum(E.summa) FROM region_exec E WHERE E.corr = P.corr AND E.kind = P.kind AND E.date BETWEEN @varKSdBegindate AND @varKSdEndDate), 0))
    FROM region_plan P WHERE P.corr = @corr
GO
-- Свод по району @corr_In за период: строки разделов 1 (доходы), 2 (расходы), 3 (источники) в 56 столбцах
CREATE PROCEDURE VJ_REPORT_SVOD_VALUE @linkRep int, @corr_In int, @dDateBegin datetime, @dDateEnd datetime, @codeDoc varchar(30), @codeDocStr varchar(30),
    @sumNumStr varchar(30), @fields varchar(500), @from varchar(500), @where varchar(500), @order varchar(500), @group varchar(500) AS
    DECLARE @corr int, @inc decimal(18,2), @exp decimal(18,2), @sql varchar(8000), @i int
    SELECT @corr = CORR FROM armColorCorr WHERE SvodCorr = @corr_In OR CORR = @corr_In
    SELECT @inc = isnull(sum(summa), 0) FROM region_exec WHERE corr = @corr AND kind = 0 AND date BETWEEN @dDateBegin AND @dDateEnd
    SELECT @exp = isnull(sum(summa), 0) FROM region_exec WHERE corr = @corr AND kind = 1 AND date BETWEEN @dDateBegin AND @dDateEnd
    CREATE TABLE #lines(orders int, razdel int, name varchar(200), code varchar(20), cbkexp varchar(30), total decimal(18,2))
    INSERT INTO #lines VALUES (1, 1, 'Доходы бюджета - всего', '010', '00085000000000000000', @inc), (2, 1, 'Налоговые и неналоговые доходы', '011', '00010000000000000000', @inc * 0.6),
        (3, 1, 'Безвозмездные поступления', '012', '00020000000000000000', @inc * 0.4), (1, 2, 'Расходы бюджета - всего', '200', '00096000000000000000', @exp),
        (2, 2, 'Общегосударственные вопросы', '210', '00001000000000000000', @exp * 0.3), (3, 2, 'Образование', '220', '00007000000000000000', @exp * 0.7),
        (1, 3, 'Источники финансирования дефицита', '500', '00090000000000000000', @exp - @inc)
    SET @sql = 'SELECT orders AS link, name, code, cbkexp, razdel, 0 AS bar, 0 AS gr, orders'
    SET @i = 8
    WHILE @i < 56
    BEGIN
        SET @sql = @sql + ', convert(decimal(18,4), total * ' + convert(varchar, 1 + (@i - 8) % 8) + ' / 8) AS s' + convert(varchar, @i)
        SET @i = @i + 1
    END
    EXEC (@sql + ' FROM #lines ORDER BY razdel, orders')
    DROP TABLE #lines
GO
