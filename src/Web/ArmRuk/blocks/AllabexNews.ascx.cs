using System;
using System.Text.RegularExpressions;
using System.Net;

namespace Allabex.Web.ArmRuk.Blocks
{
    /// <summary>
    ///		Summary description for AllabexNews.
    /// </summary>
    public class AllabexNews : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Literal NewsBlock;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            WebClient Client = new WebClient();
            try
            {
                string Result = @"<div class='blockheading'>Новости Пример-Софт</div><ul class='block-news'>";
                string HtmlPage = Client.DownloadString(Base.GetAppSetting("newsUrl") != "" ? Base.GetAppSetting("newsUrl") : "http://www.vendor.example/lastnew.php?full=3");
                Regex re = new Regex(@"<a.*?href=['""](.*?)['""].*?>(.*?)</a>", RegexOptions.IgnoreCase);

                foreach (Match m in re.Matches(HtmlPage))
                {
                    Result += string.Format("<li><a href='{0}&pda=1'>{1}</a></li>", m.Groups[1], m.Groups[2]);
                }
                Result += "</ul>";
                NewsBlock.Text = Result;

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }
    }
}
