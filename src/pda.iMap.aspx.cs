/*
 * Writes a JavaScript block for the PDA map page. It holds the size of the server map bitmap and,
 * for each level in armMapLevels ordered by width, that level's size and a grid of tile image
 * URLs. FindColor picks the dominant color in a circle around a point.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing.Imaging;
using AjaxPro;
namespace Allabex.Web.ArmRuk
{
	public class pda_iMap : System.Web.UI.Page
	{
		protected Literal DOC;
		protected Literal literalImages;

		protected void Page_Load(object sender, EventArgs e)
		{
            Base.CheckConnection();

            string query = "select Name, Width, Height, MainMap from armMapLevels order by width asc";
            DataSet ds = SqlCommon.ExecuteDataSet(query);

            // The script is written only when the query returns exactly one table. Otherwise
            // literalImages is left unset.
            if (ds != null && ds.Tables.Count == 1)
            {
                // MapManager.Instance may build the Maps here. Width and Height need its bitmap,
                // which is loaded only when MapShow is on.
                literalImages.Text = String.Format(
                    "var servmapWidth={0}; var servmapHeight={1};\r\n", MapManager.Instance.Width, MapManager.Instance.Height);

                literalImages.Text += "var images=[\r\n";

                bool f = true;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    if (!f)
                        literalImages.Text += ",\r\n";
                    f = false;

                    int w = (int)row["Width"], h = (int)row["Height"];

                    // Tiles are 250 px square, so a level gets ceil(w/250) columns of ceil(h/250)
                    // URLs each. A width of 600 gives x = 0, 250 and 500, which is 3 columns. Each
                    // level is emitted as [w,h,[[column 0 URLs],[column 1 URLs],...]].
                    int PIECE_SIZE = 250;

                    literalImages.Text += "[" + w + "," + h + ", [\r\n";

                    bool f1 = true;
                    for (int x = 0; x < w; x += PIECE_SIZE)
                    {
                        if (!f1)
                            literalImages.Text += ",\r\n";
                        f1 = false;

                        literalImages.Text += "[";
                        bool f2 = true;
                        for (int y = 0; y < h; y += PIECE_SIZE)
                        {
                            if (!f2)
                                literalImages.Text += ",";
                            f2 = false;
                        	
							// Tile indexes come from pixel offsets: x=250, y=500 gives "x1y2.jpg"
							// in the Name.pieces folder. Backslashes in Name are turned into
							// slashes too, and a leading slash is dropped so the URL stays
							// relative.
							string url =
                                string.Format("{0}.pieces\\x{1}y{2}.jpg", row["Name"], x / PIECE_SIZE, y / PIECE_SIZE).Replace('\\', '/');
                            if (url[0] == '/') url = url.Substring(1);
                            literalImages.Text += "'" + url + "'";
                        }
                        literalImages.Text += "]";
                    }

                    literalImages.Text += " ] ]";
                }
                literalImages.Text += " ];";
            }
		}

        /// <summary>
        /// Weights each pixel inside the circle by r²/(dist² + r²), from 1 at the center down to
        /// 0.5 at the edge. It returns a color only when its share of the total weight is above
        /// 90%, and otherwise returns black with alpha 111.
        /// </summary>
        private Color FindColor(Bitmap img, int x, int y, int radius)
        {
            System.Collections.Hashtable cc = new Hashtable();
            for (int dx = -radius; dx <= radius; ++dx)
                if (dx + x >= 0 && dx + x < img.Width)
                    for (int dy = -radius; dy <= radius; ++dy)
                        if (dy + y >= 0 && dy + y < img.Height && dx * dx + dy * dy <= radius * radius)
                        {
                            int d = dx * dx + dy * dy + radius * radius;
                            // d can be zero only when radius is 0. Then the weight is 0/1 = 0, the
                            // sum stays 0 and the fallback color is returned.
                            if (d == 0) d = 1;
                            double w = (double)(radius * radius) / (double)d;
                            Color c = img.GetPixel(x + dx, y + dy);
                            if (cc[c] == null) cc[c] = 0.0;
                            cc[c] = (double)cc[c] + w;
                        }

            double sum = 0;
            foreach (Color col in cc.Keys)
                sum += (double)cc[col];
            if (sum > 0)
                foreach (Color col in cc.Keys)
                    if ((double)cc[col] / sum > 0.9)
                        return col;

            return Color.FromArgb(111, 0, 0, 0);
        }
	}
}
