/*
 * Calendar page that preselects the date given in initial and, when a day is clicked, redirects
 * back to the page named in opener with the chosen day in the date parameter; opener is kept in a
 * hidden field between the first request and the postback.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
/// <summary>
/// Мобильное приложение -> Выбор даты
/// </summary>
public class pda_DateSelect : System.Web.UI.Page
{
    protected HtmlForm form1;
    protected HiddenField Opener;
    protected Calendar Calendar1;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!this.Page.IsPostBack)
        {
            try
            {
                // An unparsable initial value is swallowed and the calendar keeps its current
                // selection.
                Calendar1.SelectedDate = Convert.ToDateTime(Request["initial"]);
                Calendar1.VisibleDate = Calendar1.SelectedDate;
            }
            catch { }
            Opener.Value = Request["opener"];
        }
    }
    protected void Calendar1_SelectionChanged(object sender, EventArgs e)
    {
        // возврат только на страницу этого сайта: без схемы, сервера и папок
        string opener = Opener.Value.Substring(Opener.Value.LastIndexOfAny(new char[] { '/', '\\', ':' }) + 1);
        Response.Redirect(opener + "?date=" + Calendar1.SelectedDate.ToShortDateString());
    }
}
