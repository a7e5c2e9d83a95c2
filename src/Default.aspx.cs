namespace Allabex.Web.ArmRuk
{
    using System;
    using System.Web;
    using System.Web.UI;
    /// <summary>
    /// Стартовая страница - перенаправление на вход
    /// </summary>
    public class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Passing true ends the response here, so nothing after this redirect runs.
            Response.Redirect("Login.aspx", true);
        }
    }
}
