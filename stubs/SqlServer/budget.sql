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
