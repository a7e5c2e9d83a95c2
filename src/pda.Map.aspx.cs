using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Web;
using Allabex.Web.ArmRuk;
using System.Collections;

namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Clickable map page. A click on an area with one dominant colour redirects to the map menu.
    /// Otherwise a real-scale window around the click is shown.
    /// </summary>
    public class pda_Map : System.Web.UI.Page
    {
        protected Literal DOC;
        protected Literal IPhoneMode;

        /// <summary>
        /// Создаёт карту
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            Bitmap bmp;
            //Получаем битовую карту
            if(Base.Trash["BMP_MAP"] is Bitmap)
                bmp = Base.Trash["BMP_MAP"] as Bitmap;
            else
            {
                // The bitmap is loaded once and then reused from Base.Trash under BMP_MAP.
                bmp = (Bitmap)Bitmap.FromFile(Base.Vars.BaseDir + Base.Vars.serverMapPath);
                Base.Trash["BMP_MAP"] = bmp;
            }
            
            int realWidth = bmp.Width;//Реальная ширина карты
            int realHeight = bmp.Height;//Реальная высота карты

            //Пропорции карты:
            int width = realWidth;
            int height = realHeight;
            // A map wider than Viewport is scaled to that width, keeping its proportions. For
            // example, 2000x1000 with Viewport 500 shows as 500x250 with zoom 4.0, and zoom is 1.0
            // when the map fits.
            if (realWidth > Base.Vars.Viewport)
            {
                width = Base.Vars.Viewport;
                height = realHeight * Base.Vars.Viewport / realWidth;
            }

            double zoom = (double)realWidth / (double)width;

            int Px = -1, Py = -1;
            Color Cur_Color;
            
            //Если переходи по ссылку
            if (this.Page.Request.QueryString.Count > 0)
            {
                // With ismap the browser appends "?x,y", which arrives as the last query value.
                // After "…&t=4&" it reads "?12,34", hence the removal of "?".
                string[] Pos = this.Page.Request.QueryString[this.Page.Request.QueryString.Count - 1].Split(',');
                Px = Convert.ToInt32(Pos[0].Replace("?", ""));
                Py = Convert.ToInt32(Pos[1]);
            }

            if (this.Page.Request.QueryString["t"] != null && this.Page.Request.QueryString["l"] != null)
            {
                // l and t are present only after a click on a real-scale window. Adding them gives
                // map coordinates, and zoom is set to 1.0 because the window is not scaled.
                Px += Convert.ToInt32(this.Page.Request.QueryString["l"]);
                Py += Convert.ToInt32(this.Page.Request.QueryString["t"]);
                zoom = 1.0;
            }
            else if (!Base.Vars.User.IsIPhone)
            {// если это не айфон, надо пересчитать координаты
                // A click on the scaled map is converted to real pixels, e.g. (100,50) with zoom 4
                // becomes (400,200).
                Px = Convert.ToInt32(Px * zoom);
                Py = Convert.ToInt32(Py * zoom);
            }

            // At real scale, or on iPhone, the colour of the single pixel is read. Otherwise
            // FindColor samples a radius of 5 shown pixels, i.e. 5*zoom real pixels, e.g. 20 at
            // zoom 4.
            if (this.Page.Request.QueryString.Count > 0)
            {
                // если масштаб не меняется или это iPhone, берём цвет точки
                if (zoom == 1.0 || Base.Vars.User.IsIPhone)
                    Cur_Color = bmp.GetPixel(Px, Py);
                else
                    Cur_Color = FindColor(bmp, Px, Py, Convert.ToInt32(5.0 * zoom));

                //если нам подходит этот цвет
                if (Cur_Color != Color.FromArgb(111, 0, 0, 0))
                {
                    // Делаем карту:
                    if (!Base.Vars.User.IsIPhone)
                        DOC.Text = HtmlMap(width, height);
                    else
                        DOC.Text = HtmlMapIPhone(width, height, zoom, realWidth, realHeight);

                    
                    // FindColor returns ARGB(111,0,0,0) when no colour dominates. Any other colour
                    // redirects with real-pixel coordinates.
                    Response.Redirect(string.Format("pda.MapMenu.aspx?x={0}&y={1}",Px,Py), true);
                    return;
                }

                //Считаем начало видимой области
                int Left = Px - Base.Vars.Viewport / 2;
                // Centres a Viewport-by-height window on the click and clamps it inside the map.
                // For example, with map width 2000 and Viewport 500, Px 1900 gives Left 1650,
                // which is clamped to 1500.
                int Top = Py - height / 2;
                if (Left < 0) Left = 0;
                if (Left + Base.Vars.Viewport > realWidth) Left = realWidth - Base.Vars.Viewport;
                if (Top < 0) Top = 0;
                if (Top + height > realHeight) Top = realHeight - height;
                
                //берём кусок карты
                DOC.Text = HtmlMapBox(width, height, Left, Top);
            }
            else
            {
                if (!Base.Vars.User.IsIPhone)
                    DOC.Text = HtmlMap(width, height);
                else
                    DOC.Text = HtmlMapIPhone(width, height, zoom, realWidth, realHeight);
            }
        }


        /// <summary>
        /// Создаёт кусок карты
        /// </summary>
        /// <param name="Width">Ширина окна</param>
        /// <param name="Height">Высота окна</param>
        /// <param name="Left">Координата по горизонтали</param>
        /// <param name="Top">Координата по вертикали</param>
        /// <returns></returns>
        private string HtmlMapBox(int Width, int Height, int Left, int Top)
        {
            // The map is the background, offset by -Left/-Top. The next ismap click returns l and
            // t, and the trailing &amp; keeps the appended "?x,y" in a separate query value.
            string mapHtml = "<div style=\"background: url({0}) -{3}px -{4}px;width:{1}px;height:{2}px\"><a href=\"pda.Map.aspx?l={3}&amp;t={4}&amp;\"><img src=\"App_Themes/Desktop/round/0.gif\" ismap=\"ismap\" width=\"{1}\" height=\"{2}\" /></a></div>";
            return string.Format(mapHtml, Base.Vars.BaseURL + Base.Vars.clientMapPath.Replace("\\","/"), Width, Height, Left, Top);
        }

        /// <summary>
        /// Создаёт HTML документ
        /// </summary>
        /// <param name="Width">Ширина окна</param>
        /// <param name="Height">Высота окна</param>
        /// <returns>Возвращает содержимое страницы</returns>
        private string HtmlMap(int Width, int Height)
        {
            //Делаем html документ
            string mapHtml = "<a href=\"pda.Map.aspx\"><img src=\"{0}\" ismap=\"ismap\" width=\"{1}\" height=\"{2}\" /></a>";
            return string.Format(mapHtml, Base.Vars.BaseURL + Base.Vars.clientMapPath.Replace("\\", "/").TrimStart('/'), Width, Height);
        }
        
        /// <summary>
        /// Находит цвет, который подходит нам:
        /// </summary>
        /// <param name="img">картинка</param>
        /// <param name="x">координата x</param>
        /// <param name="y">координата y</param>
        /// <param name="radius">радиус области</param>
        /// <returns>Возвращает необходимый цвет</returns>
        private Color FindColor(Bitmap img, int x, int y, int radius)
        {
            // Sums a weight for each colour over the pixels inside the circle and the map bounds.
            // The weight r²/(d²+r²) falls from 1 at the centre to 0.5 at the edge. With radius 0
            // every weight is 0, so the no-match colour is returned.
            Hashtable col = new Hashtable();
            for (int i = -radius; i <= radius; i++)
            {
                if (i + x < 0 || i + x >= img.Width) continue;
                for (int j = -radius; j <= radius; j++)
                {
                    if (j + y < 0 || j + y >= img.Height) continue;
                    if (i * i + j * j > radius * radius) continue;
                    int lenTo = i * i + j * j + radius * radius;
                    if (lenTo == 0) lenTo = 1;
                    double d = ((double)(radius * radius) / (double)lenTo);

                    Color pix = img.GetPixel(x + i, y + j);
                    //в зависимости от расстояния увеличиваем "вес" цвета
                    if (col[pix] == null) col[pix] = (double)0;
                    col[pix] = (double)col[pix] + d;
                }
            }

            //смотрим, нет ли цвета с весом больше 0.9 от общего веса
            double SUM = 0;
            foreach (Color key in col.Keys) SUM += (double)col[key];
            // A colour wins only with more than 90% of the total weight, so at most one can match.
            // Colours compare including alpha.
            if (SUM > 0)
                foreach (Color key in col.Keys)
                    if ((double)col[key]/SUM > 0.9)
                        return key;

            return Color.FromArgb(111, 0, 0, 0);
        }

        /// <summary>
        /// Создаёт HTML документ для IPhone
        /// </summary>
        /// <param name="Width">Ширина окна</param>
        /// <param name="Height">Высота окна</param>
        /// <param name="Zoom">Масштаб</param>
        /// <param name="RealWidth">Реальная ширина карты</param>
        /// <param name="RealHeight">Реальная высота карты</param>
        /// <returns>Возвращает содержимое страницы</returns>
        private string HtmlMapIPhone(int Width, int Height, double Zoom, int RealWidth, int RealHeight)
        {
            //Делаем html документ
            string mapHtml = string.Format("<img src=\"{0}\" id=\"map\" ismap=\"ismap\" width=\"{1}\" height=\"{2}\" onclick=\"mapclick()\" />",
                                            Base.Vars.clientMapPath.Replace("\\", "/"), Width, Height);

            // Shows the IPhoneMode block. The image click calls mapclick on the client instead of
            // following an ismap link.
            IPhoneMode.Visible = true;

            return mapHtml;
        }
    }
}
