/*
 * Builds the control panel table by comparing the two newest documents dated on or before the
 * user's current date. GetDocumentList chooses its query by Base.Vars.ControlPanelType. Type 0
 * calls D0512884_SELECT, filtered by the main account and the Begin to Current date range; any
 * other type lists DOCUMENTS_0531775. GetControlPanelTable sorts that list and loads the top two
 * documents through GetDocument. It then emits one row per indicator configured for the current
 * type, holding the indicator's value and its direction of change.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Allabex.Web.ArmRuk
{
    public class ControlPanelData
    {
        public static DataSet GetDocumentList()
        {
            if (Base.Vars.ControlPanelType == 0)
            {
                // The filter text is built inside SQL. Quotes in @cAcc are doubled before
                // embedding, and an empty account makes the account test true for every row. Dates
                // are written as yyyymmdd (style 112). Values arrive as parameters, not formatted
                // into the text.
                SqlCommand Cmd = new SqlCommand(@"
                        Declare @cWhere varchar(200)
                        Declare @dDateBegin datetime
                        Declare @dDateEnd datetime

                        set @dDateBegin = convert(datetime,@cBegin)
                        set @dDateEnd = convert(datetime,@cEnd)
                        
                        select @cWhere = ' ((exists (select * from dbo.s_account bbb where bbb.link=r1.baccount and bbb.account=''' + replace(@cAcc,'''','''''') + ''')) OR ''' + replace(@cAcc,'''','''''') + '''='''') AND R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + ''''
                        exec D0512884_SELECT @cWhere_Add = @cWhere");
                Cmd.Parameters.AddWithValue("@cBegin", UserSqlDates.Instance.Begin ?? "");
                Cmd.Parameters.AddWithValue("@cEnd", UserSqlDates.Instance.Current ?? "");
                Cmd.Parameters.AddWithValue("@cAcc", Base.Vars.MainAcc ?? "");
                return SqlCommon.ExecuteDataSet(Cmd);
            }

            #region else
            else
            {
                return SqlCommon.ExecuteDataSet("EXECUTE [dbo].[LIST] @cObjCode = 'DOCUMENTS_0531775'");
            }

            #endregion
        }

        public static DataSet GetDocumentData(int Link)
        {
            string Cmd;
            // Link is an int, so formatting it into the command text can only insert digits.
            if (Base.Vars.ControlPanelType == 0)
                Cmd = string.Format("exec D0512884_SELECT @nMode = 1, @nLink = {0}", Link);
            else
                Cmd = string.Format("EXEC [dbo].[EDIT] @Link = {0}, @ObjCode = 'DOCUMENTS_0531775'", Link);
            return SqlCommon.ExecuteDataSet(Cmd);
        }

        public static DataRow GetDocument(int Link)
        {
            DataSet ds = GetDocumentData(Link);
            // Returns the first row of the first result table, or logs and returns null when the
            // call fails or yields no rows.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return GetDocumentData(Link).Tables[0].Rows[0];
            }
            Logger.Error(string.Format("При получение документа {0} произошла ошибка.", Link));
            return null;
        }

        public static DataTable GetControlPanelTable()
        {
            DataSet DocList = GetDocumentList();
            if (DocList == null || DocList.Tables.Count == 0 || DocList.Tables[0].Rows.Count == 0)
            {
                Logger.Error("Не удалось получить документы для расчета. Проверьте правильность настройки типа контрольной панели");
                return null;
            }
            // Uses a DataTable.Select date literal to keep documents dated on or before the
            // current date, newest first; DocRows[0] is the latest.
            DataRow[] DocRows = DocList.Tables[0].Select("[date]<=#" + CustomDateTime.ConvertToYMDP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD) + "#", "DATE DESC");
            if (DocRows.Length == 0)
            {
                Logger.Error("Список документов пуст");
                return null;
            }
            DataRow Doc1 = GetDocument((Int32)DocRows[0]["link"]);
            DataRow Doc2;
            // With only one document, Doc2 is Doc1, so every Sign comes out 0.
            if (DocRows.Length > 1)
                Doc2 = GetDocument((Int32)DocRows[1]["link"]);
            else
                Doc2 = Doc1;
            if (Doc1 == null || Doc2 == null)
                return null;

            DataTable result = new DataTable();
            result.Columns.Add("date");
            result.Columns.Add("Code");
            result.Columns.Add("Name");
            result.Columns.Add("Part");
            result.Columns.Add("Row");
            result.Columns.Add("ShortName");
            result.Columns.Add("Itemization", typeof(Boolean));
            result.Columns.Add("Value");
            result.Columns.Add("Sign", typeof(Int32));
            result.Columns.Add("baccount");
            result.Columns.Add("bcorr");

            // Takes only configured indicator rows whose CP equals the current panel type. Each
            // row's Code names a column of the document row.
            foreach (DataRow row in ControlPanelRowsManager.GetTable().Rows)
                if (Convert.ToInt32(row["CP"]) == Base.Vars.ControlPanelType)
                {
                    DataRow NewRow = result.NewRow();
                    NewRow["date"] = Doc1["date"];
                    NewRow["Code"] = (string)row["Code"];
                    NewRow["Name"] = (string)row["Name"];
                    NewRow["Part"] = (string)row["Part"];
                    NewRow["Row"] = (string)row["Row"];
                    // ShortName falls back to Name when it is empty.
                    NewRow["ShortName"] = string.IsNullOrEmpty((string)row["ShortName"]) ? (string)row["Name"] : (string)row["ShortName"];
                    NewRow["Itemization"] = ((string)row["Itemization"] == "1");
                    string Code = (string)NewRow["Code"];
                    NewRow["Value"] = Doc1[Code];
                    // The result is -1, 0 or 1 by the change from the previous document. Example:
                    // Doc1 = 150 and Doc2 = 120 gives 1, and a value that fell gives -1.
                    NewRow["Sign"] = Math.Sign(Convert.ToDecimal(Doc1[Code]) - Convert.ToDecimal(Doc2[Code]));
                    NewRow["baccount"] = Doc1["baccount"];
                    NewRow["bcorr"] = Doc1["bcorr"];
                    result.Rows.Add(NewRow);
                }

            return result;
        }
    }
}
