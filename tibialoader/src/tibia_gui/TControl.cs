namespace tibia_gui {
	// Base of the controls that give a plain Windows Forms control the tibia_gui look.
	public class TControl {
	}
}
