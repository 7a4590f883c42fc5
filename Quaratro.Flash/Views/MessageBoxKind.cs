namespace Quaratro.Flash.Views {
	/// <summary>
	/// Chooses the image, the title and the buttons of the message box.
	/// </summary>
	public enum MessageBoxKind {
		Warning,
		Fatal,
		Confirmation,
		Information,
		Retry
	}
}
