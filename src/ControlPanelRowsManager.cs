/*
 * Reads App_Data/ControlPanelRows.xml once into a static DataTable that every request shares. The
 * lookups filter that table by panel type, part and row, or by code. They return an empty string
 * when nothing matches.
 */
using System;
using System.Linq;
using System.Data;
using System.Web;

namespace Allabex.Web.ArmRuk
{
	public class ControlPanelRowsManager
	{
		/// <summary>
		/// Null until the first GetTable call, then kept for the lifetime of the application.
		/// </summary>
		static DataTable dt;

        public static DataTable GetTable()
		{
			if (dt == null)
			{
				DataSet ds = new DataSet();
				ds.ReadXml(HttpContext.Current.Server.MapPath("App_Data\\ControlPanelRows.xml"));

				// Only a file that yields exactly one table is used. Otherwise an empty table is
				// cached, and the file is not read again.
				if (ds != null && ds.Tables.Count == 1)
				{
					dt = ds.Tables[0];
				}
				else
					dt = new DataTable();
			}
            return dt;
		}

        public static string GetNameByPartAndRow(int Part, int Row)
        {
            DataRow[] rows = GetTable().Select(String.Format(@"CP='{0}' AND Part='{1}' AND Row='{2}'", Base.Vars.ControlPanelType, Part, Row));
            if(rows.Length == 0)
                return "";
            // Only the first match is used, and the as-cast yields null when Name is not a string.
            return rows[0]["Name"] as string;
        }

        public static string GetNameByCode(string Code)
        {
            DataRow[] rows = GetTable().Select(String.Format(@"Code='{0}'", Code));
            if (rows.Length == 0)
                return "";
            return rows[0]["Name"] as string;
        }
	}
}
