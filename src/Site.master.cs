/*
 * Master page whose load handler calls Base.CheckConnection for every page that uses it. The
 * markup supplies the menu and the head and content placeholders.
 */
using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;

namespace Allabex.Web.ArmRuk
{
    public partial class Site : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
        }
    }
}
