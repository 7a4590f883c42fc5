namespace Quaratro.Flash.EmrInterface {
	/// <summary>
	/// Names one module class in an assembly file; kept in FlashSettings.xml with the engine.
	/// </summary>
	public struct ModuleDescriptor {

		public ModuleDescriptor(string name, string filePath, string className, string description)
			: this() {
			Name = name;
			FilePath = filePath;
			ClassName = className;
			Description = description;
		}

		public string Name { get; set; }

		public string FilePath { get; set; }

		public string ClassName { get; set; }

		public string Description { get; set; }
	}
}
