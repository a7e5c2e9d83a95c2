/*
 * Renders the same paged account lookup as Dictionary. Parameters are read from the query string,
 * the form or posted controls and carried in hidden fields. The dict_state_list result is cached
 * per user, type and varn and filtered in memory by account prefix. Rows are shown 20 per page,
 * with retrow and tostart as the client hooks. Here the page links are added with no separating
 * spaces.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Caching;


namespace Allabex.Web.ArmRuk
{
    public class pda_Dictionary : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected HiddenField Opener;
        protected HiddenField varn;
        protected HiddenField type;
        protected HiddenField pagest;
        protected TextBox filt;
        protected PlaceHolder DOC;
        protected PlaceHolder phPaging;

        /// <summary>
        /// Order of lookup: query string, then the form by plain name, then the posted UniqueID of
        /// a form1 child whose ID matches. Values are trimmed, blanks fall through, and any
        /// exception returns def.
        /// </summary>
        private string GetParam(string param, string def)
        {
            try
            {
                if (!string.IsNullOrEmpty(Request.QueryString[param]))
                    return Request.QueryString[param].Trim();

                if (!string.IsNullOrEmpty(Request.Form[param]))
                    return Request.Form[param].Trim();

                foreach (Control c in form1.Controls)
                {
                    if (c.ID != null && c.ID.CompareTo(param) == 0 && !string.IsNullOrEmpty(Request.Form[c.UniqueID]))
                        return Request.Form[c.UniqueID].Trim();
                }
                return def;
            }
            catch
            {
                return def;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            try
            {
                type.Value = GetParam("type", "");
                filt.Text = GetParam("filt", "");
                Opener.Value = GetParam("Opener", "");
                // Both numbers are round-tripped through Int64, so bad text throws and 007 is
                // stored as 7. The rethrown message repeats both raw values.
                pagest.Value = Convert.ToInt64(GetParam("pagest", "0")).ToString();
                varn.Value = Convert.ToInt64(GetParam("varn", "0")).ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Некорректные входные параметры.\r\n{0}\r\npagest={1}, varn={2}", ex.Message, GetParam("pagest", "0"), GetParam("varn", "0")));
            }

            // Any type other than acc renders nothing.
            switch (type.Value)
            {
                case "acc": //счета
                    {
                        // A value valid for Int64 but above Int32 range throws here.
                        int pageSt = Convert.ToInt32(pagest.Value);

                        string query = string.Format("exec dict_state_list {0}", varn.Value);
                        string cacheKey = string.Format("Dictionary-{0}-{1}-{2}", Base.Vars.User.Name, type.Value, varn.Value);
                        DataSet ds;
                        // The list is fetched once per user, type and varn; later requests for
                        // other pages or filters read the cached DataSet.
                        if (Cache[cacheKey] is DataSet)
                        {
                            ds = Cache[cacheKey] as DataSet;
                        }
                        else
                        {
                            ds = SqlCommon.ExecuteDataSet(query);
                            Cache[cacheKey] = ds;
                        }

                        // Matches accounts beginning with the filter text; quotes are doubled so
                        // the text stays one literal in the row-filter expression.
                        DataRow[] result = ds.Tables[0].Select("[CACCOUNT] like '" + filt.Text.Replace("'", "''") + "%'");

                        int res_cnt = result.Length;
                        int count = 20;

                        string html = "";

                        html = "<table class=\"dict\" cellspacing=\"0\"><tr><th>Номер счета</th><th>Кр.наименование</th><th>ИНН</th></tr>";
                        // Shows up to 20 rows from index pageSt and stops at the last match. A
                        // pageSt past the end gives a header-only table.
                        for (int i = 0; i < count; i++)
                        {
                            int resultIndex = pageSt + i;
                            if (resultIndex >= res_cnt)
                                break;
                            // Row class alternates row1, row0 from the first row of the page; an
                            // empty CCORR shows a non-breaking space.
                            html += string.Format(@"<tr class=""row{3}""><td><a href=""javascript:retrow('{4},{5},{6}')"">{0}</a></td><td style='text-align:left'>{1}</td><td>{2}</td></tr>",
                            result[resultIndex]["CACCOUNT"],
                            result[resultIndex]["CORR_SNAME"],
                            result[resultIndex]["CCORR"] == System.DBNull.Value ? "&nbsp;" : result[resultIndex]["CCORR"],
                            i & 1 ^ 1,
                            result[resultIndex]["ACCOUNT"],
                            result[resultIndex]["BACCOUNT"],
                            result[resultIndex]["CORR"]);
                        }
                        html = html + "</table>";

                        DOC.Controls.Add(new LiteralControl(html));

                        // With 41 matches the page starts are 0, 20 and 40, labelled 0 to 2. The
                        // current page is a red span and the others are tostart links.
                        if (res_cnt > count)
                        {
                            for (int i = 0; i < res_cnt; i += count)
                            {
                                if (pageSt != i)
                                {
                                    HyperLink hl = new HyperLink();
                                    hl.Text = (i / count).ToString();
                                    hl.NavigateUrl = "javascript:tostart(" + i.ToString() + ")";
                                    phPaging.Controls.Add(hl);
                                }
                                else
                                {
                                    phPaging.Controls.Add(new LiteralControl("<span style=\"color:red\">" + (i / count).ToString() + "</span>"));
                                }
                            }
                        }

                        break;
                    }
            }
        }
    }

}
