using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Microsoft.ApplicationBlocks.Data;
using System.Collections;
using log4net;

namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Подключение и выполнение запросов SqlServer
    /// </summary>
    public class SqlCommon
    {
        private static VarsClass Vars { get { return Base.Vars; } }

        public static string GetScalar(string queryString)
        {
            return ExecuteScalar(Vars.ConnectionString, queryString);

        }
        public static string GetScalar(string queryString, string connString)
        {
            return ExecuteScalar(connString,queryString );

        }

        /// <summary>
        /// Получить значение свойства пользовательского объекта
        /// </summary>
        /// <param name="aObject">Код объекта</param>
        /// <param name="objectField">Код свойства</param>
        /// <returns></returns>
        public static string GetUserObjectPropertyValue(string aObject, string objectField)
        {
            // Runs on a separate connection built from Vars.ConnectionString. It does not see the
            // caller's temp tables or session settings.
            return GetUserObjectPropertyValue(aObject, objectField, NewSqlConnection(Vars.ConnectionString));
        }
        /// <summary>
        /// Получить значение свойства пользовательского объекта
        /// в данном конкретном соединении
        /// </summary>
        /// <param name="aObject"></param>
        /// <param name="objectField"></param>
        /// <param name="sc"></param>
        /// <returns></returns>
        public static string GetUserObjectPropertyValue(string aObject, string objectField, SqlConnection sc)
        {
            // Passing 0 as the third argument differs from GetSystemObjectPropertyValue, which
            // passes null.
            return ExecuteScalar(sc, string.Format("select dbo.get_val('{0}','{1}', 0)", EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField)));
        }

        public static void getData(DataSet ds, SqlConnection cn, string repNum, string param, bool squery, string group, object objCode)
        {
            SqlDataAdapter da = new SqlDataAdapter();
            // Rows keep the Added state after the fill.
            da.AcceptChangesDuringFill = false;
            string qr = Vars.ConnStartSQL + " ";
            if (objCode != null)
            {
                // The temp table lives in the same session as the procedure, which lets the
                // procedure read the document code.
                qr += string.Format("create table #tFormConsDoc(doc_code varchar(30)) insert into #tFormConsDoc(doc_code) values('{0}') ", EscapeSqlLiteral(objCode));
            }
            if (squery)
            {
                if (group != null)
                    qr += string.Format("exec m_exec_squery {0},{1},'',{2}", repNum, param, group);
                else
                    qr += string.Format("exec m_exec_squery {0},{1}", repNum, param);
            }
            else
            {
               

                if (group != null)
                    qr += string.Format("exec m_exec_query {0},{1},'',{2}", repNum, param, group);
                else
                    qr += string.Format("exec m_exec_query {0},{1}", repNum, param);
            }
            if (objCode != null)
            {
                qr += " drop table #tFormConsDoc";
            }
            SqlCommand cmd = new SqlCommand(qr);
            cmd.Connection = cn;
            cmd.CommandTimeout = Vars.CommandTimeout;
            cmd.CommandType = CommandType.Text;
            da.SelectCommand = cmd;
            if (cn.State != System.Data.ConnectionState.Open) { cn.Open(); }

            da.Fill(ds, "data");

            // The connection is closed even if the caller opened it. This line is skipped when
            // Fill throws.
            cn.Close();
        }

        //--------------------------------------------------
        /// <summary>
        /// Получить смещение (д.з.)
        /// </summary>
        /// <param name="aObject">Код объекта</param>
        /// <returns>Смещение объекта</returns>
        public static string GetObjectId(string aObject)
        {
            return GetScalar(string.Format("select dbo.obj_id('{0}')", EscapeSqlLiteral(aObject)));
        }
        /// <summary>
        /// Получить значение свойства пользовательского объекта
        /// </summary>
        /// <param name="aObject">Код объекта</param>
        /// <param name="objectField">Код свойства</param>
        /// <returns></returns>
        public static string GetUserObjectPropertyValueRec(string aObject, string objectField)
        {
            return ExecuteScalar(Vars.ConnectionString, string.Format("select * from dbo.get_val_rec_user('{0}','{1}', 0)", EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField)));
        }
        /// <summary>
        /// Получить значение свойства системного объекта
        /// </summary>
        /// <param name="aObject">Код объекта</param>
        /// <param name="objectField">Код свойства</param>
        /// <returns></returns>
        public static string GetSystemObjectPropertyValue(string aObject, string objectField)
        {
            return ExecuteScalar(Vars.ConnectionString, string.Format("select dbo.get_val('{0}','{1}', null)", EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField)));
        }


        public static void SetObjectPropertyValue(string aObject, string objectField, string fieldValue)
        {
            ExecuteNonQuery(string.Format("exec set_val '{0}', '{1}', 0, '{2}'", EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField), fieldValue.Replace("'", "''")));
        }

        public static void SetObjectPropertyValue(string nProcedure, string aObject, string objectField, string fieldValue)
        {
            // nProcedure is inserted as it is and must be a procedure name.
            ExecuteNonQuery(string.Format("exec {0} @ObjCode='{1}', @PropCode='{2}', @Value='{3}'", nProcedure, EscapeSqlLiteral(aObject), EscapeSqlLiteral(objectField), fieldValue.Replace("'", "''")));
        }

        /// <summary>
        /// Экранирование значения для подстановки в строковый литерал SQL
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            // Null stays null, and string.Format renders it as an empty literal ''.
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        public static void SQLCheckRegistration(SqlConnection sqlConnection)
        {
        }

        public static void CheckSQLUserNullError(SqlException ex)
        {

        }

        /// <summary>
        /// Корректировка поля ex.HelpLink для отображения ошибок процедур,кот. содержат ошибку
        /// </summary>
        /// <param name="ex"></param>
        private static void CorrectSqlExceptionHelpLink(SqlException ex)
        {
            string exHelpLink = string.Empty;
            foreach (SqlError error in ex.Errors)
            {
                // Appends to any existing HelpLink, adding one entry per SqlError, for example
                // "[PROC: p][LN: 12][SL: 16][MS: text]<br>".
                ex.HelpLink += string.Format("[PROC: {0}][LN: {1}][SL: {2}][MS: {3}]<br>",
                    error.Procedure, error.LineNumber, error.Class, error.Message);
            }
        }

        /// <summary>
        /// Создать новое соединение - выполняет необходимые процедуры перед возвращением
        /// объекта соединения
        /// </summary>
        /// <returns></returns>
        public static SqlConnection NewSqlConnection()
        {
            return NewSqlConnection(Vars.ConnectionString);
        }
        /// <summary>
        /// Создать новое соединение - выполняет необходимые процедуры перед возвращением
        /// объекта соединения
        /// </summary>
        /// <returns></returns>
        public static SqlConnection NewSqlConnection(string connectionString)
        {
            // Every connection returned here has already had Vars.ConnStartSQL sent; an empty
            // script is skipped.
            SqlConnection conn = new SqlConnection(connectionString);
            SQLCheckRegistration(conn);
            ExecuteNonQuery(conn, Vars.ConnStartSQL);
            return conn;
        }

        #region ExecuteNonQuery

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки
        /// </summary>
        /// <param name="queryString">Запрос</param>
        public static void ExecuteNonQuery(string queryString)
        {
            ExecuteNonQuery(Vars.ConnectionString, queryString);
        }

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки
        /// </summary>
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param>
        public static void ExecuteNonQuery(string connectionString, string queryString)
        {
            ExecuteNonQuery(connectionString, queryString, null);
        }

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки,
        /// перед выполнением которого требуется выполнить произвольные скрипты.
        /// Пример предварительных скриптов:
        /// 1) установка контекста
        /// 2) установить пользователя
        /// </summary>
        /// <param name="queryString">Запрос</param>
        /// <param name="preScripts">Предварительный скрипт(ы)</param>
        public static void ExecuteNonQuery(string queryString, params StringCollection[] preScripts)
        {
            ExecuteNonQuery(Vars.ConnectionString, queryString, preScripts);
        }

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки,
        /// перед выполнением которого требуется выполнить произвольные скрипты
        /// </summary>
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param>
        /// <param name="preScripts">Предварительный скрипт(ы)</param>
        public static void ExecuteNonQuery(string connectionString, string queryString, params StringCollection[] preScripts)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                ExecuteNonQuery(sqlConnection, preScripts);
                ExecuteNonQuery(sqlConnection, queryString);
            }
        }

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки,
        /// перед выполнением которого требуется выполнить произвольные скрипты
        /// </summary>
        /// <param name="sqlConnection">Подключение</param>
        /// <param name="preScripts">Предварительные скрипты</param>
        public static void ExecuteNonQuery(SqlConnection sqlConnection, params StringCollection[] preScripts)
        {
            // preScripts may be null. Collections run in order, each string as a separate command,
            // and empty strings are skipped.
            if (preScripts == null)
            {
                return;
            }
            foreach (StringCollection sCollection in preScripts)
            {
                foreach (string sQuery in sCollection)
                {
                    ExecuteNonQuery(sqlConnection, sQuery);
                }
            }
        }

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки
        /// </summary>
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="queryString">Запрос</param>
        public static void ExecuteNonQuery(SqlConnection sqlConnection, string queryString)
        {
            // A null or empty query does nothing.
            if (string.IsNullOrEmpty(queryString))
            {
                return;
            }
            try
            {
                SqlHelper.ExecuteNonQuery(sqlConnection, CommandType.Text, queryString, Vars.CommandTimeout);
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                // The log entry holds the full query text before the exception is rethrown.
                Logger.Error(
                    string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number),
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        #endregion

        #region ExecuteSQLCommand

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки
        /// </summary>
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="sqlCommand">Запрос</param>
        /// <returns>Запрос с установленными параметрами</returns>
        public static SqlCommand ExecuteSQLCommand(SqlConnection sqlConnection, SqlCommand sqlCommand)
        {
            try
            {
                sqlCommand.Connection = sqlConnection;
                // This overwrites any timeout the caller set on the command.
                sqlCommand.CommandTimeout = Vars.CommandTimeout;
                sqlCommand.ExecuteNonQuery();

                return sqlCommand;
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                Logger.Error(
                    string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", sqlCommand.CommandText, ex.Procedure, ex.Number),
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки
        /// </summary>
        /// <param name="sqlCommand">Запрос</param>
        /// <returns>Запрос с установленными параметрами</returns>
        public static SqlCommand ExecuteSQLCommand(SqlCommand sqlCommand)
        {
            return ExecuteSQLCommand(Vars.ConnectionString, sqlCommand);
        }

        /// <summary>
        /// Выполнить запрос, не возвращающий результат выборки
        /// </summary>
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="sqlCommand">Запрос</param>
        /// <returns>Запрос с установленными параметрами</returns>
        public static SqlCommand ExecuteSQLCommand(string connectionString, SqlCommand sqlCommand)
        {
            using (SqlConnection conn = NewSqlConnection(connectionString))
            {
                // The connection is disposed on return. The returned command still carries its
                // parameters, so output values can be read from it.
                return ExecuteSQLCommand(conn, sqlCommand);
            }
        }
        
        #endregion

        #region ExecuteDataTable

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>
        public static DataTable ExecuteDataTable(string queryString)
        {
            return ExecuteDataTable(Vars.ConnectionString, queryString);
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>
        public static DataTable ExecuteDataTable(string connectionString, string queryString)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                return ExecuteDataTable(sqlConnection, queryString);
            }
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>
        public static DataTable ExecuteDataTable(SqlConnection sqlConnection, string queryString)
        {
            DataSet queryRezult = SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, queryString, Vars.CommandTimeout);

            // Callers get null when the query returns no result set.
            if ((queryRezult == null) || (queryRezult.Tables.Count == 0))
            {
                return null;
            }
            else
            {
                return queryRezult.Tables[0];
            }
        }

        #endregion

        #region ExecuteDataSet

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(string queryString)
        {
            return ExecuteDataSet(Vars.ConnectionString, queryString);
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(string connectionString, string queryString)
        {
            return ExecuteDataSet(connectionString, queryString, null);
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="queryString">Запрос</param>
        /// <param name="preScripts">Предварительный скрипт(ы)</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(string queryString, params StringCollection[] preScripts)
        {
            return ExecuteDataSet(Vars.ConnectionString, queryString, preScripts);
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param>
        /// <param name="preScripts">Предварительный скрипт(ы)</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(string connectionString, string queryString, params StringCollection[] preScripts)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                return ExecuteDataSet(sqlConnection, queryString, preScripts);
            }
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, string queryString)
        {
            return ExecuteDataSet(sqlConnection, queryString, null);
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="queryString">Запрос</param>
        /// <param name="preScripts">Предварительный скрипт(ы)</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, string queryString, params StringCollection[] preScripts)
        {
            ExecuteNonQuery(sqlConnection, preScripts);

            try
            {
                return SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, queryString, Vars.CommandTimeout);
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                Logger.Error(
                    string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number),
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="sqlCommand">Запрос</param>
        /// <param name="preScripts">Предварительный скрипт(ы)</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(SqlCommand sqlCommand, params StringCollection[] preScripts)
        {
            // preScripts run first on the same connection as the command.
            using (SqlConnection sqlConnection = NewSqlConnection(Vars.ConnectionString))
            {
                ExecuteNonQuery(sqlConnection, preScripts);

                return ExecuteDataSet(sqlConnection, sqlCommand);
            }
        }

        /// <summary>
        /// Выполнить запрос с параметрами, возвращающий результат выборки
        /// </summary>
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="sqlCommand">Запрос</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(string connectionString, SqlCommand sqlCommand)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                return ExecuteDataSet(sqlConnection, sqlCommand);
            }
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки
        /// </summary>
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="sqlCommand">Запрос</param>        
        /// <returns>Результирующая таблица</returns>
        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, SqlCommand sqlCommand)
        {
            try
            {
                DataSet ds = new DataSet();

                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandTimeout = Vars.CommandTimeout;

                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);

                // Fill names the tables Table, Table1, ...
                da.Fill(ds);

                return ds;
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                Logger.Error(
                    string.Format("Ошибка ExecuteDataSet(SqlConnection, out SqlCommand) [{0} :: {1}]", ex.Procedure, ex.Number),
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        #endregion

        #region ExecuteDataSetByDataReader

        /// <summary> 
        /// Выполнить запрос, возвращающий результат выборки
        /// одним вызовом DataReader
        /// </summary> 
        /// <param name="queryString">Запрос</param> 
        /// <returns>Результирующая таблица</returns>
        public static DataSetInfo ExecuteDataSetByDataReader(string queryString)
        {
            return ExecuteDataSetByDataReader(Vars.ConnectionString, queryString, false);
        }

        /// <summary> 
        /// Выполнить запрос, возвращающий результат выборки
        /// одним вызовом DataReader
        /// </summary> 
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSetInfo ExecuteDataSetByDataReader(string queryString, bool useTableIdx)
        {
            return ExecuteDataSetByDataReader(Vars.ConnectionString, queryString, useTableIdx);
        }

        /// <summary> 
        /// Выполнить запрос, возвращающий результат выборки
        /// одним вызовом DataReader
        /// </summary> 
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param> 
        /// <returns>Результирующая таблица</returns>
        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString)
        {
            return ExecuteDataSetByDataReader(connectionString, queryString, false);
        }

        /// <summary> 
        /// Выполнить запрос, возвращающий результат выборки
        /// одним вызовом DataReader
        /// </summary> 
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param> 
        /// <returns>Результирующая таблица</returns>
        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString, bool useTableIdx)
        {
            return ExecuteDataSetByDataReader(connectionString, queryString, useTableIdx, null);
        }

        /// <summary> 
        /// Выполнить запрос, возвращающий результат выборки
        /// одним вызовом DataReader
        /// </summary> 
        /// <param name="queryString">Запрос</param> 
        /// <param name="preScripts">Предварительный скрипт(ы)</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSetInfo ExecuteDataSetByDataReader(string queryString, params StringCollection[] preScripts)
        {
            return ExecuteDataSetByDataReader(Vars.ConnectionString, queryString, false, preScripts);
        }

        /// <summary> 
        /// Выполнить запрос, возвращающий результат выборки
        /// одним вызовом DataReader
        /// </summary> 
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param> 
        /// <param name="preScripts">Предварительный скрипт(ы)</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString, bool useTableIdx, params StringCollection[] preScripts)
        {
            using (SqlConnection conn = NewSqlConnection(connectionString))
            {
                ExecuteNonQuery(conn, preScripts);

                return ExecuteDataSetByDataReader(conn, queryString, useTableIdx);
            }
        }

        public static DataSetInfo ExecuteDataSetByDataReader(SqlConnection sqlConnection, string queryString)
        {
            SqlDataReader dr;

            try
            {
                SqlCommand cmd = new SqlCommand(queryString, sqlConnection);

                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = Vars.CommandTimeout;
                dr = cmd.ExecuteReader();
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                Logger.Error(
                    string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure, ex.Number),
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }

            return ExecuteDataSetByDataReader(dr, false);
        }

        /// <summary> 
        /// Выполнить запрос, возвращающий результат выборки
        /// одним вызовом DataReader
        /// </summary> 
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="queryString">Запрос</param> 
        /// <returns>Результирующая таблица</returns>
        public static DataSetInfo ExecuteDataSetByDataReader(SqlConnection sqlConnection, string queryString, bool useTableIdx)
        {
            SqlDataReader dr;

            try
            {
                SqlCommand cmd = new SqlCommand(queryString, sqlConnection);

                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = Vars.CommandTimeout;
                dr = cmd.ExecuteReader();
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                Logger.Error(
                    string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure, ex.Number),
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }

            return ExecuteDataSetByDataReader(dr, useTableIdx);
        }

        /// <summary> 
        /// Выполнить запрос, возвращающий результат выборки
        /// одним вызовом DataReader
        /// </summary> 
        /// <param name="sqlDataReader">SQLDataReader</param>
        /// <returns>Результирующая таблица</returns>
        public static DataSetInfo ExecuteDataSetByDataReader(SqlDataReader sqlDataReader, bool useIdxTable)
        {
            try
            {
                DataSetInfo dataSetInfo = new DataSetInfo();

                int idx = 0;

                // The first result is processed before NextResult is called, so a batch with no
                // result set still adds one empty table.
                do
                {
                    DataTable dt = new DataTable();

                    DataTable tInfo = sqlDataReader.GetSchemaTable();

                    for (int i = 0; i < sqlDataReader.FieldCount; i++)
                    {
                        string fieldName = string.Format("{0}", tInfo.Rows[i]["ColumnName"]).ToLower();
                        SqlDbType fieldType = (SqlDbType)tInfo.Rows[i]["ProviderType"];
                        Type fieldDataType = (Type)tInfo.Rows[i]["DataType"];
                        int fieldSize = (int)tInfo.Rows[i]["ColumnSize"];

                        dt.Columns.Add(fieldName, fieldDataType);
                        // FieldTypes keys are the lower-case column name plus the result-set
                        // number: 0-based with useIdxTable, 1-based without it. A column "Sum" in
                        // the second result becomes "sum1" or "sum2". The DataTable column keeps
                        // the unsuffixed name.
                        fieldName = useIdxTable ? fieldName + idx : fieldName + (idx + 1);

                        // The first entry for a key wins. Two columns with the same name in one
                        // result set make Columns.Add above throw.
                        if (!dataSetInfo.FieldTypes.Contains(fieldName))
                        {
                            switch (fieldType)
                            {
                                case SqlDbType.Char:
                                case SqlDbType.VarChar:
                                    // Char and VarChar are recorded with their size, such as
                                    // "VarChar(50)", and the size also goes to FieldSizes. Decimal
                                    // is recorded as "Decimal(18,2)". Other types, NVarChar
                                    // included, are stored as the SqlDbType value, not as text.
                                    dataSetInfo.FieldTypes.Add(fieldName, string.Format("{0}({1})", fieldType, tInfo.Rows[i]["ColumnSize"]));
                                    if (!dataSetInfo.FieldSizes.Contains(fieldName))
                                    {
                                        dataSetInfo.FieldSizes.Add(fieldName, tInfo.Rows[i]["ColumnSize"]);
                                    }
                                    break;

                                case SqlDbType.Decimal:
                                    object numericPrecision = tInfo.Rows[i]["NumericPrecision"];
                                    object numericScale = tInfo.Rows[i]["NumericScale"];
                                    dataSetInfo.FieldTypes.Add(fieldName, string.Format("{0}({1},{2})", fieldType, numericPrecision, numericScale));
                                    break;

                                default:
                                    dataSetInfo.FieldTypes.Add(fieldName, fieldType);
                                    break;
                            }
                        }
                    }

                    // SQL NULLs are stored as DBNull.Value.
                    while (sqlDataReader.Read())
                    {
                        object[] vals = new object[sqlDataReader.FieldCount];
                        sqlDataReader.GetValues(vals);
                        dt.Rows.Add(vals);
                    }

                    idx++;

                    // With useIdxTable, tables are named "1", "2", ...; otherwise the empty name
                    // is left for the collection to assign on Add.
                    dt.TableName = useIdxTable ? idx.ToString() : dt.TableName;
                    dataSetInfo.Data.Tables.Add(dt);
                }
                while (sqlDataReader.NextResult());

                return dataSetInfo;
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                Logger.Error(
                    string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure, ex.Number),
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
            finally
            {
                // The reader is closed on every path; the connection is left to the caller.
                sqlDataReader.Close();
            }
        }


        #endregion

        #region ExecuteXmlReader

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки в виде XmlReader
        /// </summary>
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>        
        private static XmlReader ExecuteXmlReader(SqlConnection sqlConnection, string queryString)
        {
            try
            {
                return SqlHelper.ExecuteXmlReader(sqlConnection, CommandType.Text, queryString, Vars.CommandTimeout);
            } 
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                Logger.Error(
                    string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number), 
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Выполнить запрос, возвращающий результат выборки в виде XmlDocument
        /// </summary>
        /// <param name="queryString">Запрос</param>
        /// <returns>Результирующая таблица</returns>        
        public static XmlDocument ExecuteXmlDocument(string queryString)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(Vars.ConnectionString))
            {
                XmlDocument xmlDocument = new XmlDocument();

                using (XmlReader xmlReader = ExecuteXmlReader(sqlConnection, queryString))
                {
                    xmlDocument.Load(xmlReader);
                }

                return xmlDocument;
            }
        }

        #endregion

        #region ExecuteScalar

        /// <summary>
        /// Выполнить запрос, возвращающий первое значение, найденное в таблице
        /// </summary>
        /// <param name="connectionString">Строка соединения</param>
        /// <param name="queryString">Запрос</param>
        /// <returns>Значение</returns>
        public static string ExecuteScalar(string connectionString, string queryString)
        {
            using (SqlConnection sqlConnection = NewSqlConnection(connectionString))
            {
                return ExecuteScalar(sqlConnection, queryString);
            }
        }
        
        /// <summary>
        /// Обычный ДатаСет
        /// </summary>
        /// <param name="strComm"></param>
        /// <param name="sc"></param>
        /// <returns></returns>
        public static DataSet GetDS(string strComm, SqlConnection sc, params SqlParameter[] pars)
        {
            DataSet ds = new DataSet();
            try
            {
                // GetDS opens sc if it is closed and leaves it open.
                if (sc.State != ConnectionState.Open)
                    sc.Open();
        
                // These are the SET options SQL Server requires when a batch touches indexed views
                // or indexes on computed columns.
                SqlDataAdapter mySqlDataAdapter = new SqlDataAdapter("SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF " + strComm, sc);

                mySqlDataAdapter.AcceptChangesDuringFill = false;
                // The timeout is in seconds and ignores Vars.CommandTimeout: 1,000,000 s is about
                // 11.6 days.
                mySqlDataAdapter.SelectCommand.CommandTimeout = 1000000;
                mySqlDataAdapter.SelectCommand.Parameters.AddRange(pars);
    
                mySqlDataAdapter.Fill(ds);          
            }
            catch (SqlException ex)
            {
                Logger.Error(string.Format("{0} [{1}]", strComm, sc.Database), ex);
                // On any error the caller gets null instead of an exception.
                ds = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message );
                ds = null;
            }

            return ds;
        }

        #region ExecuteScalar

        /// <summary>
        /// Выполнить запрос, возвращающий первое значение, найденное в таблице
        /// </summary>
        /// <param name="sqlConnection">Соединение</param>
        /// <param name="queryString">Запрос</param>
        /// <returns>Значение</returns>
        public static string ExecuteScalar(SqlConnection sqlConnection, string queryString)
        {
            try
            {
                object queryRezult = SqlHelper.ExecuteScalar(sqlConnection, CommandType.Text, queryString, Vars.CommandTimeout);
                // A row whose value is SQL NULL gives "", while no rows at all gives null.
                return queryRezult == null ? null : queryRezult.ToString();
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);

                Logger.Error(
                    string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString, ex.Procedure, ex.Number),
                    ex);

                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Выполнить запрос, возвращающий первое значение, найденное в таблице
        /// </summary>
        /// <param name="queryString">Запрос</param>
        /// <returns>Значение</returns>
        public static string ExecuteScalar(string queryString)
        {
            return ExecuteScalar(Vars.ConnectionString, queryString);
        }
        #endregion
        #endregion

        #region Private methods
        
        /// <summary>
        /// Стабильный метод получения нового соединения 
        /// </summary>
        /// <param name="connParam">Строка подключения</param>
        /// <returns>Соединение</returns>
        internal static SqlConnection NewSqlConnection(string[] connParam)
        {
            return NewSqlConnection(BaseConnectionString(connParam));
        }

        /// <summary>
        /// Строка подключения к базе АРМ: базе пользователя или одной из BksBase
        /// </summary>
        /// <param name="connParam">Сервер и база</param>
        /// <returns>Строка подключения</returns>
        public static string BaseConnectionString(string[] connParam)
        {
            string name = string.Join(".", connParam);
            // The name must equal the user's server.database, or one entry of the comma-separated
            // BksBase, ignoring case, and must have exactly two parts. Credentials and other
            // settings come from Vars.ConnectionString; only the server and database are replaced.
            bool known = string.Compare(name, Vars.User.SqlServer + "." + Vars.User.DataBase, true) == 0;
            foreach (string b in (Vars.BksBase ?? "").Split(','))
                known |= string.Compare(name, b.Trim(), true) == 0;
            if (!known || connParam.Length != 2)
                throw new Exception("База " + name + " не входит в список баз АРМ");
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Vars.ConnectionString);
            builder.DataSource = connParam[0];
            builder.InitialCatalog = connParam[1];
            return builder.ConnectionString;
        }

        /// <summary>
        /// Сервер и база из строки "сервер.база" (в имени сервера могут быть точки)
        /// </summary>
        public static string[] SplitBase(string serverBase)
        {
            int k = serverBase.LastIndexOf('.');
            // "host.domain.db" gives ["host.domain", "db"]. A name with no dot gives one element,
            // which BaseConnectionString rejects.
            return k < 0 ? new string[] { serverBase } : new string[] { serverBase.Substring(0, k), serverBase.Substring(k + 1) };
        }


        #endregion      
    }

    /// <summary>
    /// Структура данных с информацией о полученном DataSet'е
    /// </summary>
    public class DataSetInfo
    {
        /// <summary>
        /// DataSet
        /// </summary>
        public DataSet Data;
        /// <summary>
        /// Информациия о типах полей в DataSet'е
        /// </summary>
        public Hashtable FieldTypes;
        public Hashtable FieldSizes;

        /// <summary>
        /// FieldTypes and FieldSizes are keyed by the lower-case column name plus the result-set
        /// number.
        /// </summary>
        public DataSetInfo()
        {
            Data = new DataSet();
            FieldTypes = new Hashtable();
            FieldSizes = new Hashtable();
        }
    }
}
