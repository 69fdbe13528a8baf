/*
 * Holds the bitmaps the tibia_gui controls draw with, taken from the updater's resources.
 * Initalize must run before any form or bar draws, because until then every field is null.
 */
using System.Drawing;
using updater.Properties;

namespace tibia_gui {
	// The images every tibia_gui control draws with.
	public static class TGraphics {
		public static Bitmap background;
		public static Bitmap title_l, title_c, title_r;
		public static Bitmap border_l, border_r, border_b_l, border_b_c, border_b_r;
		public static Bitmap empty_bar_left, empty_bar, empty_bar_right;
		public static Bitmap blue_bar_left, blue_bar, blue_bar_right;

		public static void Initalize() {
			// TForm tiles this image under the whole window, and the test compares a form's
			// BackgroundImage with it by reference.
			background = Resources.tgui_bg;
			title_l = Resources.title_l;
			title_c = Resources.title_c;
			title_r = Resources.title_r;
			border_l = Resources.border_l;
			border_r = Resources.border_r;
			border_b_l = Resources.border_b_l;
			border_b_c = Resources.border_b_c;
			border_b_r = Resources.border_b_r;
			empty_bar_left = Resources.empty_bar_left;
			empty_bar = Resources.empty_bar;
			empty_bar_right = Resources.empty_bar_right;
			blue_bar_left = Resources.blue_bar_left;
			blue_bar = Resources.blue_bar;
			blue_bar_right = Resources.blue_bar_right;
		}
	}
}
