/*
 * Page that writes the prebuilt HTML from Base.Vars.WeatherHTML into its literal on every load,
 * with no connection check.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Allabex.Web.ArmRuk;

namespace Allabex.Web.ArmRuk
{
    public class pda_Weather : System.Web.UI.Page
    {
        protected Literal DOC;

        protected void Page_Load(object sender, EventArgs e)
        {
            DOC.Text = Base.Vars.WeatherHTML;
        }

    }
}
