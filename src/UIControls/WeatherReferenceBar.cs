/*
 * A clickable attribution strip for weather forecasts: it paints a fixed caption centred in the
 * control above a bottom border line. A click opens the mobile forecast page for the site id it
 * was built with, and without a site id a click does nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORROLIO.Utils;
using LORROLIO.UIControls;

using System.Diagnostics;

namespace LORROLIO.UIControls
{
	/// <summary>
	/// Summary description for WeatherReferenceBar.
	/// </summary>
	internal class WeatherReferenceBar : System.Windows.Forms.UserControl
	{
		string m_siteId;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		    this.SuspendLayout();
		    // 
		    // WeatherReferenceBar
		    // 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
		    this.AutoScaleMode =
		        System.Windows.Forms.AutoScaleMode.Dpi;
		    this.Name = "WeatherReferenceBar";
		    this.Size = new System.Drawing.Size(142, 49);
		    this.ResumeLayout(false);
		}
		#endregion

		public WeatherReferenceBar(string siteId)
		{
			BackColor = this.BackColor = ControlsProperties.getInstance().ListColorSelectedTop;;			
			m_siteId = siteId;
			TabStop = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			SolidBrush brush = new SolidBrush(Color.Black);
			string text = "прогноз по данным gismeteo.ru";
			// The caption is measured with the same font used to draw it, and half its size is
			// subtracted to centre it; e.g. text 100 pixels wide on a 142-pixel control starts at
			// x = 21.
			SizeF size = e.Graphics.MeasureString(text,ControlsProperties.getInstance().FontMain);
			Font font = ControlsProperties.getInstance().FontMain;
			e.Graphics.DrawString(text,font,brush,Width/2 - size.Width/2,Height/2 - size.Height/2);
			brush.Dispose();

			// The line sits on row Height - 1, the last row inside the client area.
			using (Pen pen = new Pen(ControlsProperties.getInstance().ListColorBorderBottom))
				e.Graphics.DrawLine(pen,0,Height - 1,Width,Height - 1);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if((m_siteId == null) || (m_siteId == "")) return;
			// The site id goes into the path unescaped, e.g. id 4368 becomes the segment
			// /weather/4368/.
			string url = "http://m.gismeteo.ru/weather/" + m_siteId + "/";
			Process.Start("xdg-open", "\"" + url + "\"");
		}
	}
}
