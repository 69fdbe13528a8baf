/*
 * Draws a bar from the TGraphics bar images, the track and then the fill, each as a left cap,
 * tiled centre images and a right cap.
 */
using System.Drawing;

namespace tibia_gui {
	// A progress bar: the empty track with the blue fill over percent of it.
	public class TBar : TControl {
		int width;

		public TBar(int w) {
			width = w;
		}

		public void Draw(Graphics g, int x, int y, int percent) {
			DrawBar(g, x, y, width, TGraphics.empty_bar_left, TGraphics.empty_bar, TGraphics.empty_bar_right);
			// Integer arithmetic: width 100 at 50 percent gives 50, and a fill of 0 draws no blue.
			int fill = width * percent / 100;
			if(fill > 0)
				DrawBar(g, x, y, fill, TGraphics.blue_bar_left, TGraphics.blue_bar, TGraphics.blue_bar_right);
		}

		static void DrawBar(Graphics g, int x, int y, int w, Bitmap left, Bitmap center, Bitmap right) {
			g.DrawImage(left, x, y, left.Width, left.Height);
			for(int i = x + left.Width; i < x + w - right.Width; i += center.Width)
				g.DrawImage(center, i, y, center.Width, center.Height);
			// Max keeps the right cap from starting inside the left one when w is narrower than
			// both caps.
			g.DrawImage(right, x + System.Math.Max(w - right.Width, left.Width), y, right.Width, right.Height);
		}
	}
}
