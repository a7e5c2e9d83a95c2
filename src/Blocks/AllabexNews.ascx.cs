/*
 * Builds a news block from the links on a remote page. Page_Load downloads the page from the
 * newsUrl app setting, or from a built-in address when that setting is empty. It pulls each
 * anchor's href and text with a regex and writes them as list items into NewsBlock. A download or
 * parse failure is logged, and NewsBlock is left unset.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;
using System.Web;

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
                    // адрес и текст ссылки - текст чужой страницы: в блок только http(s) и относительные адреса, закодированными
                    string href = HttpUtility.HtmlDecode(m.Groups[1].Value);
                    // Skips an href that starts with a scheme other than http or https, such as
                    // "javascript:" or "mailto:". Addresses without a scheme, which are relative,
                    // pass through.
                    if (Regex.IsMatch(href, @"^\s*(?!https?:)[a-z][a-z0-9+.\-]*:", RegexOptions.IgnoreCase))
                        continue;
                    // The href is attribute-encoded and the link text is decoded and then
                    // re-encoded. "&pda=1" is appended to every href as it is.
                    Result += string.Format("<li><a href='{0}&pda=1'>{1}</a></li>", HttpUtility.HtmlAttributeEncode(href), HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)));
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
