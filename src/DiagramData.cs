/*
 * Fetches document data through SqlCommon, choosing between two query forms by
 * Base.Vars.ControlPanelType. GetData returns every result table for a date range, and GetDocValue
 * returns one field of one document picked by its link.
 */
using System;
using Infragistics.WebUI.UltraWebChart;
using System.Data;

namespace Allabex.Web.ArmRuk
{
    public class DiagramData
    {
        public static DataSet GetData(DateTime DateBegin, DateTime DateEnd)
        {

            string queryString;

            if (Base.Vars.ControlPanelType == 0)
            { 
                // Each date goes through ToShortDateString and then ConvertToYMD with DMYP. That
                // yields yyyyMMdd only when the current culture's short date has the dd.MM.yyyy or
                // dd.MM.yy shape, and an empty string otherwise. Quotes are stripped from MainAcc
                // before it enters the SQL literal, and an empty MainAcc makes the account
                // condition true for every row.
                queryString = string.Format(@"Declare @cWhere varchar(200)
              Declare @dDateBegin datetime
              Declare @dDateEnd datetime
              set @dDateBegin = convert(datetime,'{0}')
              set @dDateEnd = convert(datetime,'{1}')
              select @cWhere = ' ((exists (select * from dbo.s_account bbb where bbb.link=r1.baccount and bbb.account=''{2}'')) OR ''{2}''='''') AND R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + ''''
              exec D0512884_SELECT @cWhere_Add = @cWhere"
                  , CustomDateTime.ConvertToYMD(DateBegin.ToShortDateString(), CustomDateTime.DF.DMYP),
                  CustomDateTime.ConvertToYMD(DateEnd.ToShortDateString(), CustomDateTime.DF.DMYP),
                  Base.Vars.MainAcc.Replace("'", ""));
            }

            else
            {
                // Links of rem1 rows in the date range are stored in sys_link under a fresh RID,
                // which is passed to dbo.list. sys_link_delete is then called with the same RID.
                queryString = string.Format(@"declare @RID uniqueidentifier, @DOCUMENTS_0531775 int
            set @DOCUMENTS_0531775 = dbo.obj_id('DOCUMENTS_0531775')
            set @RID=newid()
            insert dbo.sys_link(RID,link)

            select @RID,link
            from dbo.rem1 where object = @DOCUMENTS_0531775 and date between '{0}' AND '{1}'

            exec dbo.list @cObjCode = 'DOCUMENTS_0531775', @RID = @RID

            exec sys_link_delete @RID=@RID", 
                  CustomDateTime.ConvertToYMD(DateBegin.ToShortDateString(), CustomDateTime.DF.DMYP),
                  CustomDateTime.ConvertToYMD(DateEnd.ToShortDateString(), CustomDateTime.DF.DMYP));
            }

            return SqlCommon.ExecuteDataSet(queryString);
        }


        public static object GetDocValue(int Link, string Type)
        {
            string queryString;

            if (Base.Vars.ControlPanelType == 0)
            {
            queryString = string.Format("exec D0512884_SELECT @nMode = 1, @nLink = {0}"
                , Link);
            }

            else
            {
                queryString = string.Format(@"EXEC [dbo].[EDIT] @Link = {0}, @ObjCode = 'DOCUMENTS_0531775'",
                Link);
            }

            DataSet ds_Rezult = SqlCommon.ExecuteDataSet(queryString);

            // Only the first row of the first table is read; an empty result, or a column named by
            // Type that does not exist, makes this lookup throw.
            return ds_Rezult.Tables[0].Rows[0][Type];
            
        }
    
    }
}
