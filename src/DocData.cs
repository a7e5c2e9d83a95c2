/*
 * Runs document signature calls as single SQL batches against a database picked by server and
 * name. Each method formats its batch with the object code (quotes doubled) and the integer link,
 * then runs it through SqlCommon.ExecuteDataSet. The batches that fetch text or save a signature
 * commit. The status and info reads end in rollback, so anything the called procedures write there
 * is undone.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Allabex.Web.ArmRuk
{
    public class DocData
    {
        /// <summary>
        /// Delegates to SqlCommon with the server and database passed as a two-element array.
        /// </summary>
        private static string BuildConnectionString(string Server, string Database)
        {
            return SqlCommon.BaseConnectionString(new string[] { Server, Database });
        }

        /// <summary>
        /// Registers the link under a new uniqueidentifier in dbo.sys_link, then has SIGNGETTEXT
        /// build the text for that id. Returns the "text" column of the first returned row, or an
        /// empty string when nothing comes back.
        /// </summary>
        public static string GetTextToSigning(string Server, string Database, string ObjCode, int ObjLink)
        {
            string c = BuildConnectionString(Server, Database);

            string sql = string.Format(
@"begin tran
                    declare @RID uniqueidentifier
                    set @RID=newid()
                    insert dbo.sys_link (rid,link) values(@RID,{0})
                    exec dbo.SIGNGETTEXT @ObjCode ='{1}', @RID = @RID, @Mode = 'SIGN'
                  commit", ObjLink, ObjCode.Replace("'", "''"));

            DataSet ds = SqlCommon.ExecuteDataSet(c, sql);
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0]["text"].ToString();
            return "";
        }
        public static void SetSignature(string Server, string Database, string ObjCode, int ObjLink, string Sign)
        {
            string c = BuildConnectionString(Server, Database);

            // The procedure receives the name of a temp table holding a single link-and-signature
            // row. The temp table is dropped inside the same transaction. The returned DataSet is
            // not read.
            string sql = string.Format(
@"begin tran
                    create table #abc (link int, [signature] text)
                    insert #abc (link,[signature]) select {0}, '{2}'
                    exec web_sign_DocsSign @cDocCode='{1}', @cTableLinks='#abc', @xmlLinks=null
                    drop table #abc
                commit", ObjLink, ObjCode.Replace("'", "''"), Sign.Replace("'", "''"));

            DataSet ds = SqlCommon.ExecuteDataSet(c, sql);
        }
        public static DataTable GetSignStatus(string Server, string Database, string ObjCode, int ObjLink)
        {
            string c = BuildConnectionString(Server, Database);

            // Signature_Info fills #ttt_DocInfo, whose column list must match what that procedure
            // inserts. The select returns it before the rollback discards the batch's writes.
            string sql = string.Format(
@"begin tran
                    create table #ttt_DocInfo (id int, doc_link int, level tinyint, date datetime, users int, CertServerVersion varchar(50), XPKSwVersion varchar(50), CheckSignature varchar(4), CheckSignatureStatus varchar(500), FindCertificate varchar(4), FindCertificateStatus varchar(500), CheckChain varchar(4), CheckChainStatus varchar(500), CadesCheck varchar(4), CadesCheckStatus varchar(500), Subject varchar(500), SubjectName varchar(500), [Check] varchar(4), REASON varchar(2000), OrganizationName varchar(128))
                    create table #ttt (link int)
                    insert #ttt (link) select {0}
                    exec Signature_Info @cObjCode = '{1}', @cTable = '#ttt', @cInto = '#ttt_DocInfo' 
                    select * from #ttt_DocInfo
                    drop table #ttt_DocInfo
                    drop table #ttt
                  rollback", ObjLink, ObjCode.Replace("'", "''"));

            DataSet ds = SqlCommon.ExecuteDataSet(c, sql);
            // Returns null rather than an empty table when there are no signature rows.
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0];
            return null;
        }
        public static DataSet GetDocInfo(string Server, string Database, string ObjCode, int ObjLink)
        {
            string c = BuildConnectionString(Server, Database);

            // Placeholder {1} appears twice. Table 0 of the result holds the object name from
            // s_objects, and the tables after it come from doc_select.
            string sql = string.Format(
                @"begin tran
                    select [name] from s_objects where code='{1}'
                    exec doc_select @cObjCode='{1}', @nLink={0}
                rollback", ObjLink, ObjCode.Replace("'", "''"));

            return SqlCommon.ExecuteDataSet(c, sql);
        }
        
    }
}
