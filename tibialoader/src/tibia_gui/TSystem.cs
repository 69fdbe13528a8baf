/*
 * Gives a Windows Forms window a painted frame of its own. TSystem wraps the form in a TForm,
 * which removes the system border, tiles the background and paints the title strip and the borders
 * on each Paint. It also wraps in a TButton every Button that sits directly in the form's
 * Controls. The owning form must pass each message to TForm.TWndProc after its base handling, so
 * that dragging the title strip moves the window, and TGraphics must be initialised first.
 */
using System.Drawing;
using System.Windows.Forms;

namespace tibia_gui {
	// Gives a form the tibia_gui look: no system frame, the tiled background, a title bar,
	// borders and TButtons.
	public class TSystem {
		public TForm tform;

		public TSystem(Form form) {
			tform = new TForm(form);
			// Only top-level controls are checked, so buttons inside panels are not wrapped.
			foreach(Control c in form.Controls) {
				if(c is Button)
					new TButton((Button)c);
			}
		}
	}

	public class TForm : TControl {
		const int WM_NCHITTEST = 0x84;
		const int HTCLIENT = 1;
		const int HTCAPTION = 2;

		Form form;
		Font font;
		SolidBrush brush;

		public TForm(Form f) {
			form = f;
			font = new Font("Tahoma", 8, FontStyle.Bold);
			brush = new SolidBrush(Color.FromArgb(223, 223, 223));
			form.FormBorderStyle = FormBorderStyle.None;
			form.BackgroundImage = TGraphics.background;
			form.BackgroundImageLayout = ImageLayout.Tile;
			form.Paint += new PaintEventHandler(form_Paint);
		}

		void form_Paint(object sender, PaintEventArgs e) {
			Graphics g = e.Graphics;
			// With no system border, the client area is the whole window.
			int w = form.ClientSize.Width, h = form.ClientSize.Height;

			// Title bar with the form's text.
			g.DrawImage(TGraphics.title_l, 0, 0, TGraphics.title_l.Width, TGraphics.title_l.Height);
			for(int x = TGraphics.title_l.Width; x < w - TGraphics.title_r.Width; x += TGraphics.title_c.Width)
				g.DrawImage(TGraphics.title_c, x, 0, TGraphics.title_c.Width, TGraphics.title_c.Height);
			g.DrawImage(TGraphics.title_r, w - TGraphics.title_r.Width, 0, TGraphics.title_r.Width, TGraphics.title_r.Height);
			SizeF s = g.MeasureString(form.Text, font);
			// Centres the title in the strip. For example, a 300 px wide form with 100 px of text
			// starts the text at x = 100.
			g.DrawString(form.Text, font, brush, w / 2 - s.Width / 2, (TGraphics.title_c.Height - s.Height) / 2);

			// Side and bottom borders.
			int top = TGraphics.title_c.Height, bottom = h - TGraphics.border_b_c.Height;
			// The side borders run from below the title to the top of the bottom strip, in steps
			// of border_l's height.
			for(int y = top; y < bottom; y += TGraphics.border_l.Height) {
				g.DrawImage(TGraphics.border_l, 0, y, TGraphics.border_l.Width, TGraphics.border_l.Height);
				g.DrawImage(TGraphics.border_r, w - TGraphics.border_r.Width, y, TGraphics.border_r.Width, TGraphics.border_r.Height);
			}
			g.DrawImage(TGraphics.border_b_l, 0, bottom, TGraphics.border_b_l.Width, TGraphics.border_b_l.Height);
			for(int x = TGraphics.border_b_l.Width; x < w - TGraphics.border_b_r.Width; x += TGraphics.border_b_c.Width)
				g.DrawImage(TGraphics.border_b_c, x, bottom, TGraphics.border_b_c.Width, TGraphics.border_b_c.Height);
			g.DrawImage(TGraphics.border_b_r, w - TGraphics.border_b_r.Width, bottom, TGraphics.border_b_r.Width, TGraphics.border_b_r.Height);
		}

		// Called after the form's own handling: a hit on the title bar drags the window.
		public void TWndProc(ref Message m) {
			// Only points that the default handling called client area are changed; other results
			// are left as they are.
			if(m.Msg == WM_NCHITTEST && (int)m.Result == HTCLIENT) {
				// LParam packs screen coordinates, x in the low 16 bits and y in the high 16 bits.
				// The cast through short keeps negative positions on monitors left of or above the
				// primary one negative.
				Point p = form.PointToClient(new Point((short)((int)m.LParam & 0xFFFF), (short)(((int)m.LParam >> 16) & 0xFFFF)));
				// Reporting HTCAPTION makes Windows treat a press on the title strip as a drag of
				// the window.
				if(p.Y < TGraphics.title_c.Height)
					m.Result = (System.IntPtr)HTCAPTION;
			}
		}
	}
}
