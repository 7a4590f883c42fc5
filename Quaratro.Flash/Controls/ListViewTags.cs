namespace Quaratro.Flash.Controls {
	/// <summary>
	/// Values of a ListView's Tag that the cell controls read.
	/// </summary>
	public enum ListViewTags {
		/// <summary>
		/// The focused row shows its editors.
		/// </summary>
		InEditMode
	}
}
