/*
 * Builds the control panel's navigation bar as links joined with " | " into the DOC literal. Each
 * link is added only when its flag in Base.Vars is set, and page names get a "pda." prefix for PDA
 * users. The reports section reads report catalogs from one database per configured section.
 * ModiReportTable then merges entries that share a name, and the section adds one link per merged
 * entry. The home and period links are always present.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Allabex.Web.ArmRuk.Blocks
{
    /// <summary>
    /// Description of ControlPanelMenu.
    /// </summary>
    public partial class ControlPanelMenu : System.Web.UI.UserControl
    {
        protected Literal DOC;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            StringCollection NewMenu = new StringCollection();
            NewMenu.Add(string.Format("<a href='{0}ControlPanel.aspx'>Главная</a>", Base.Vars.User.IsPDA ? "pda." : ""));

            #region Reports

            if (Base.Vars.ReportsShow)
            {
                DataTable MainTable = new DataTable();
                DataTable dsReportCatalogs = null;

                MainTable.Columns.Add("link");
                MainTable.Columns.Add("name");
                MainTable.Columns.Add("base");

                // ArmForReports is a comma list of section codes, and the k-th section is read
                // from the k-th database in BaseDB. With one section, BaseDB has just one slot.
                string[] Sections = Base.Vars.ArmForReports.Split(',');
                string[] BaseDB;
                if (Sections.Length > 1)
                {
                    BaseDB = Base.Vars.BksBase.Split(',');
                }
                else
                {
                    BaseDB = new string[1];
                }
                // Slot 0 is always the current user's server.database, replacing the first BksBase
                // entry when there is one.
                BaseDB[0] = string.Concat(Base.Vars.User.SqlServer, '.', Base.Vars.User.DataBase);

                for (int k = 0; k < Sections.Length; k++)
                {
                    if (!string.IsNullOrEmpty(Sections[k]))
                    {
                        string[] Arr = SqlCommon.SplitBase(BaseDB[k]);
                        // Selects catalog rows (object is null) that are children of the gate row
                        // whose code is the section. Each row is tagged with its database name in
                        // a base column. Quotes in the section code are doubled before it is
                        // placed in the SQL text.
                        dsReportCatalogs = SqlCommon.ExecuteDataTable(SqlCommon.BaseConnectionString(Arr), string.Format("select link,name,'{0}' as base from gate where link in (select child_id from t_gate where parent_id=(select link from gate	where code='{1}')) and object is null", BaseDB[k], Sections[k].Replace("'", "''")));
                        if (dsReportCatalogs != null)
                            foreach (DataRow EachRowReportCatalogs in dsReportCatalogs.Rows)
                            {
                                MainTable.Rows.Add(EachRowReportCatalogs.ItemArray);
                            }
                    }                   
                }

                // Merging happens before links are built, so a report name found in several
                // databases gives a single menu entry.
                MainTable = ModiReportTable(MainTable);

                if (MainTable.Rows.Count > 0)
                {
                    foreach (DataRow EachRowReports in MainTable.Rows)
                    {
                        // Placeholders: {0} is the pda prefix, {1} the link (possibly a comma list
                        // after merging), {2} the name, {3} the current user date converted with
                        // DF.YMD, and {4} the URL-encoded base list matching {1} item by item.
                        NewMenu.Add(string.Format("<a href='{0}ReportsList.aspx?date={3}&link={1}&base={4}'>{2}</a>",
                            Base.Vars.User.IsPDA ? "pda." : "", EachRowReports["link"], EachRowReports["name"],
                            CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD),
                                System.Web.HttpUtility.UrlEncode((string)EachRowReports["base"])));

                    }
                }
            }

            #endregion

            #region Additional reports

            if (Base.Vars.ShowReportsFromCP)
            {
                NewMenu.Add(string.Format("<a href='{0}AdditionalReports.aspx'>Дополнительно</a>",Base.Vars.User.IsPDA ? "pda." : ""));
            }

            #endregion


            if (Base.Vars.AccStateShow)
            {
                NewMenu.Add(string.Format("<a href='{0}AccStateList.aspx'>Счета</a>",Base.Vars.User.IsPDA ? "pda." : ""));
            }
            if (Base.Vars.MapShow)
            {
                // The map page depends on the device: a desktop page for non-PDA users, an iPhone
                // page, or the generic PDA page.
                if (!Base.Vars.User.IsPDA)
                    NewMenu.Add("<a href='FormMaps.aspx'>Карта</a>");
                else if (Base.Vars.User.IsIPhone)
                    NewMenu.Add("<a href='pda.iMap.aspx'>Карта</a>");
                else
                    NewMenu.Add("<a href='pda.Map.aspx'>Карта</a>");
            }
            if (Base.Vars.StorageReportsShow)
            {
                // PathForStorageReports is used as the whole href, without the pda prefix.
                NewMenu.Add(string.Format("<a href='{0}'>Субъекты РФ</a>", Base.Vars.PathForStorageReports));
            }
            
            NewMenu.Add(string.Format("<a href='{0}Period.aspx'>Период</a>", Base.Vars.User.IsPDA ? "pda." : ""));
           
            // Shown only to PDA users, so the prefix here always resolves to "pda.".
            if (Base.Vars.ShowWeather && Base.Vars.User.IsPDA)
            {
                NewMenu.Add(string.Format("<a href='{0}Weather.aspx'>Погода</a>", Base.Vars.User.IsPDA ? "pda." : ""));
            }

            string[] Result = new string[NewMenu.Count];
            NewMenu.CopyTo(Result, 0);
            DOC.Text = string.Join(" | ", Result);
        }

        /// <summary>
        /// Merges rows whose name text is equal. The first row with a name is kept, and each later
        /// match appends its link and its base after a comma, so both lists stay aligned by
        /// position. For example, rows (5, "A", "s1.db1") and (9, "A", "s2.db2") become one row
        /// with link "5,9" and base "s1.db1,s2.db2". Names in dt are unique, so at most one row
        /// matches.
        /// </summary>
        private DataTable ModiReportTable(DataTable dsReportCatalogs)
        {
            DataTable dt = dsReportCatalogs.Clone();
            foreach (DataRow RowReports in dsReportCatalogs.Rows)
            {
                int found = -1;
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    if (RowReports["name"].ToString() == dt.Rows[j]["name"].ToString())
                    {
                        found = j;
                    }
                }
                if (found > -1)
                {
                    dt.Rows[found]["link"] = dt.Rows[found]["link"].ToString() + "," + RowReports["link"].ToString();
                    dt.Rows[found]["base"] = dt.Rows[found]["base"].ToString() + "," + RowReports["base"].ToString();
                }
                else
                    dt.Rows.Add(RowReports.ItemArray);
            }
            return dt;
        }
    }
}
