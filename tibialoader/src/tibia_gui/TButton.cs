/*
 * Restyles an existing WinForms Button by hooking its events and drawing it itself. MouseDown sets
 * the pushed flag and MouseUp clears it and refreshes the button, and Paint reads that flag to
 * choose how the border is shaded. Paint tiles a shared background image, draws a one-pixel bevel,
 * then centres the caption.
 */
using System.Drawing;
using System.Windows.Forms;

namespace tibia_gui {
	// TButtons.
	public class TButton : TControl {
		Button button;
		Pen light;
		Pen dark;
		Font font;
		SolidBrush brush, disbrush;
		
		bool pushed = false;
		
		public TButton(Button b) {
			button = b;
			light = new Pen(Color.FromArgb(115, 115, 115));
			dark = new Pen(Color.FromArgb(41, 41, 41));
			// A Marlett button keeps its own font; any other button gets bold Tahoma and a fixed
			// height of 19.
			if(button.Font.Name == "Marlett") {
				font = button.Font;
			} else {
				font = new Font("Tahoma", 7, FontStyle.Bold);
				button.Height = 19;
			}

			brush = new SolidBrush(Color.FromArgb(191, 191, 191));
			disbrush = new SolidBrush(Color.FromArgb(151, 151, 151));
			
			button.Paint+=new PaintEventHandler(button_Paint);
			button.MouseDown+=new MouseEventHandler(button_MouseDown);
			button.MouseUp+=new MouseEventHandler(button_MouseUp);
			button.MouseClick+=new MouseEventHandler(button_MouseClick);
		}
		
		void button_MouseClick(object sender, MouseEventArgs e) {
		}

		void button_MouseUp(object sender, MouseEventArgs e) {
			pushed = false;
			button.Refresh();
		}
		
		void button_MouseDown(object sender, MouseEventArgs e) {
			pushed = true;
		}
		
		void button_Paint(object sender, PaintEventArgs e) {
			Graphics g=e.Graphics;
			
			// Draw the background.
			for(int i=0;i<=button.Width/TGraphics.background.Width;i++) {
				// The loop runs to the quotient inclusive, so the last tile covers any remainder.
				// With width 100 and a 32-pixel image, tiles go at 0, 32, 64 and 96.
				g.DrawImage(TGraphics.background, TGraphics.background.Width*i, 0);
			}

			// Draw the borders of the button.
			if(pushed == false) {
				// Dark bottom and right edges make the button look raised; the pushed branch swaps
				// the pens to look sunken.
				g.DrawLine(dark, 0, button.Height-1, button.Width-1, button.Height-1);
				g.DrawLine(dark, button.Width-1, 0, button.Width-1, button.Height-1);
				g.DrawLine(light, 0, 0, button.Width-1, 0);
				g.DrawLine(light, 0, 0, 0, button.Height-1);
			} else {
				g.DrawLine(light, 0, button.Height-1, button.Width-1, button.Height-1);
				g.DrawLine(light, button.Width-1, 0, button.Width-1, button.Height-1);
				g.DrawLine(dark, 0, 0, button.Width-1, 0);
				g.DrawLine(dark, 0, 0, 0, button.Height-1);
			}

			// Draw the buttons caption.
			int x, y;
			SizeF s = g.MeasureString(button.Text, font);
			x = (int)s.Width;
			y = (int)g.MeasureString(button.Text, font).Height;

			if(button.Enabled) {
				// Integer halves centre the caption, so a width of 80 and a text width of 30 give
				// x = 40 - 15 = 25.
				g.DrawString(button.Text, font, brush, button.Width/2-x/2, button.Height/2-y/2);
			} else {
				g.DrawString(button.Text, font, disbrush, button.Width/2-x/2, button.Height/2-y/2);
			}	
		}
	}
}
