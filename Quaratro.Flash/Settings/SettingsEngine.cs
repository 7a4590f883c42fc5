using Quaratro.Framework.Core;

namespace Quaratro.Flash.Settings
{
	/// <summary>
	/// Used to load and save all settings.
	/// </summary>
	public static class SettingsEngine
	{
		/// <summary>
		/// All settings share one persistor backed by "FlashSettings.xml".
		/// </summary>
		internal static Persistor<SettingsStore> PersistorSettings = new Persistor<SettingsStore>("FlashSettings.xml");

		/// <summary>
		/// Write the Settings to disc.
		/// </summary>
		public static void Write()
		{
			// Nothing reaches disk until this is called; setting Settings alone only replaces the
			// in-memory data.
			PersistorSettings.Write();
		}

		/// <summary>
		/// The settings data.
		/// </summary>
		/// <value>A SettingsStore object.</value>
		public static SettingsStore Settings
		{
			get { return PersistorSettings.Data; }
			set { PersistorSettings.Data = value; }
		}
	}
}
