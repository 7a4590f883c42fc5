using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Quaratro.EmrContract;
using Quaratro.Flash.Helpers;
using Quaratro.Flash.ViewModels;
using Quaratro.Framework.Core;
using Quaratro.Framework.Logging;
namespace Quaratro.Flash.EmrInterface {
	/// <summary>
	/// Manages modules. Provides methods for list manipulation and switching modules.
	/// </summary>
	[Serializable]
	public class ModuleEngine {

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleEngine"/> class.
		/// </summary>
		public ModuleEngine() {
			descriptorList = new List<ModuleDescriptor>();
			ActiveDescriptorIndex = -1;

			// Reflection-only loads do not resolve referenced assemblies by themselves, so without
			// this handler GetTypes in AddAssembly fails on any module that references another
			// assembly. Each new engine adds one more subscription.
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;
		}

		static Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args) {
			// Loads the dependency by its display name into the reflection-only context.
			return Assembly.ReflectionOnlyLoad(args.Name);
		}

		private IModule module;

		/// <summary>
		/// Gets the IModule currently associated with this ModuleEngine configuration. It may be null.
		/// </summary>
		/// <value>IModule implementation.</value>
		[XmlIgnore]
		public IModule Module {
			get {
				return module;
			}
			private set {
				// The old module is stopped before its handler is removed, so messages raised
				// during Stop still reach the status line and the log. Assigning the current
				// instance again stops it and then starts it again.
				if (module != null) {
					module.Stop(); // First, stop the current module
					module.MessageFromModule -= module_MessageReceived;
					module = null;
				}

				module = value;

				if (module != null) {
					module.MessageFromModule += module_MessageReceived;
					module.Start(); // Start the new module
				}
			}
		}

		static void module_MessageReceived(object sender, MessageFromModuleEventArgs e) {
			MainViewModel.StaticStatusText = e.UserMessage;
			Log.Write(e.Severity, e.SystemMessage);
		}

		/// <summary>
		/// Gets or sets the index of the descriptor associated with the IModule reference. Default is -1.
		/// </summary>
		/// <value>>Descriptor index integer.</value>
		public int ActiveDescriptorIndex { get; set; }

		private List<ModuleDescriptor> descriptorList;

		/// <summary>
		/// Gets the list of Descriptor objects that defines which modules are available in EMR. 
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "This assembly is not meant to be a reusable library")]
		public List<ModuleDescriptor> DescriptorList { get { return descriptorList; } }

		/// <summary>
		/// Inject a custom list to the descriptor list (for unit testing)
		/// </summary>
		internal void SetDescriptorList(IEnumerable<ModuleDescriptor> list) {
			// Stores a copy, so later changes to the caller's sequence are not seen.
			descriptorList = list.ToList();
		}

		private string modulesFolder;
		/// <summary>
		/// Gets or sets the modules folder within the Flash folder structure that will be automatically searched when
		/// a new DLL is dropped.
		/// </summary>
		/// <value>The modules folder.</value>
		public string ModulesFolder {
			get {
				// Built from Main.MainFolder on first read; assigning null makes the next read
				// build it again.
				if(modulesFolder == null) {
					modulesFolder = Path.Combine(Main.MainFolder, "Modules");
				}

				return modulesFolder;
			}
			set {
				modulesFolder = value;
			}
		}

		/// <summary>
		/// Loads an assembly, finding the modules within, adding it to the <see cref="DescriptorList"/> in the process.
		/// </summary>
		/// <param name="filePath">Path to the assembly</param>
		public IEnumerable<ModuleDescriptor> AddAssembly(string filePath) {
			string extractedFilePath = null;
			try {
				// An integration module package is unpacked first
				extractedFilePath = Unpack(filePath);
				// A non-null result means a package was unpacked, and the descriptor file inside
				// it is loaded instead of the package.
				if(extractedFilePath != null) {
					filePath = extractedFilePath;
				}

				var assembly = Assembly.ReflectionOnlyLoadFrom(filePath);
				// Matched by interface name, not by type, because types in the reflection-only
				// context are not the IModule type loaded for execution.
				var moduleTypes = assembly.GetTypes().Where(type => type.GetInterface(typeof(IModule).Name) != null);
				// Select is lazy: Count() below runs it once and every enumeration by the caller
				// runs it again.
				var moduleDescriptors = moduleTypes.Select(type => {
					// CustomAttributeData is used because attributes on reflection-only types
					// cannot be instantiated. Exactly one attribute is expected, with the name and
					// then the description as its first two constructor arguments; any other count
					// falls back to the type name.
					var attributes = CustomAttributeData.GetCustomAttributes(type);
					string name, description;
					if(attributes.Count == 1) {
						name = attributes[0].ConstructorArguments[0].Value.ToString();
						description = attributes[0].ConstructorArguments[1].Value.ToString();
					} else {
						name = type.ToString();
						description = "<Unique EmrInterfaceAttribute missing>";
					}
					return new ModuleDescriptor(name, filePath, type.FullName, description);
				});

				// Clearing the path stops the finally block from deleting the unpacked files.
				if(moduleDescriptors.Count() > 0) {
					// Keep the unpacked package, as it is in use now
					extractedFilePath = null;

					return moduleDescriptors;
				}

				throw new QuaratroException("The file path doesn't point to a suitable assembly.");
			}
			catch(QuaratroException) {
				throw;
			}
			catch(FileLoadException) {
				throw;
			}
			catch(Exception ex) {
				throw new QuaratroException("Error loading assembly", ex);
			}
			finally {
				if(extractedFilePath != null) {
					// clean up the package's own folder, right below ModulesFolder, at whatever depth the
					// .sem.dll lay in the package
					Directory.Delete(Path.Combine(ModulesFolder, filePath.Substring(ModulesFolder.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)[0]), true);
				}
			}
		}

		/// <summary>
		/// Unpacks the integration module package to a temp folder and returns the path to the module file it contains
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		internal string Unpack(string filePath) {
			// Case-insensitive, so "Lab.SEM.ZIP" is unpacked too. Any other path returns null and
			// is loaded directly.
			if(!filePath.ToLower().EndsWith(".sem.zip")) return null;

			var newModuleFolder = GetNewModuleFolder(filePath);
			// The trailing separator keeps a sibling such as "Lab_x2" from passing the prefix
			// check for "Lab_x".
			var moduleFolderRoot = Path.GetFullPath(newModuleFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// Unzip package
			var descriptorFilePath = string.Empty;
			using(var zf = new ZipFile(filePath))
			foreach(ZipEntry zipEntry in zf) {
				byte[] buffer = new byte[4096]; // 4K is optimum

				var entryPath = Path.Combine(newModuleFolder, zipEntry.Name).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
				// Rejects entries that resolve outside the new folder, such as "..\x.dll".
				if(!Path.GetFullPath(entryPath).StartsWith(moduleFolderRoot, StringComparison.OrdinalIgnoreCase)) {
					throw new QuaratroException("This is not a valid integration module package.");
				}
				var directory = Path.GetDirectoryName(entryPath);
				if(!string.IsNullOrEmpty(directory)) {
					Directory.CreateDirectory(directory);
				}
				// A folder entry only makes its folder.
				if(zipEntry.IsDirectory) {
					continue;
				}
				// Case-sensitive, unlike the package check. If several entries match, the last one
				// wins.
				if(zipEntry.Name.EndsWith(".sem.dll")) {
					// This file describes what modules are in this package
					descriptorFilePath = entryPath;
				}

				using(var entryStream = zf.GetInputStream(zipEntry))
				using(var destinationStream = File.Create(entryPath)) {
					StreamUtils.Copy(entryStream, destinationStream, buffer);
				}
			}
			// A package without a ".sem.dll" entry is rejected.
			if(descriptorFilePath == string.Empty) {
				throw new QuaratroException("This is not a valid integration module package.");
			}

			return descriptorFilePath;
		}

		internal string GetNewModuleFolder(string filePath) {
			// Strips two extensions, so "Lab.sem.zip" becomes "Lab".
			var folder = Path.Combine(ModulesFolder, Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filePath)));
			var date = DateTime.Today;
			// The quoted '-' keeps the culture's date separator out of the folder name. Repeats on
			// the same day get "_1", "_2" and so on.
			var newFolder = string.Format("{0}_{1:yyyy'-'MM'-'dd}", folder, date);
			int i = 0;
			while(Directory.Exists(newFolder)) {
				// Add a new version
				newFolder = string.Format("{0}_{1:yyyy'-'MM'-'dd}_{2}", folder, date, ++i);
			}
			return newFolder;
		}

		/// <summary>
		/// Kicks-off the whole active module process. Given a valid index to the <see cref="DescriptorList"/> property,
		/// this method will call all of the module's Stop methods (including the module itself) and instantiate a new one
		/// to match the given index, for it to be used.
		/// </summary>
		/// <param name="index">Given a valid index, a module will be instantiated.</param>
		public void SelectModule(int index) {
			// Only the upper bound is checked; a negative index deselects.
			if(index >= DescriptorList.Count) throw new ArgumentException("Index out of range");

			if(index >= 0 && !IsEngineSuspended) {
				// Start the new module
				var descriptor = DescriptorList[index];
				// When module is null the Equals call is skipped, which matters because
				// activeDescriptor is null after construction and after deserialization.
				if(module == null || !activeDescriptor.Equals(descriptor)) {
					// Setup new module
					Module = (IModule)Assembly.LoadFrom(descriptor.FilePath).GetType(descriptor.ClassName)
						.GetConstructor(Type.EmptyTypes).Invoke(null);
					activeDescriptor = descriptor;
				}
			} else {
				Module = null;
				activeDescriptor = new ModuleDescriptor();
			}

			// Selecting clears module suspension unless the whole engine is suspended.
			IsModuleSuspended = IsEngineSuspended;
			// Recorded even when no module is built, so EnsureModuleConstructed can rebuild it
			// later.
			ActiveDescriptorIndex = index;
		}

		/// <summary>
		/// Not serialized, so after deserialization the module is always rebuilt.
		/// </summary>
		[NonSerialized]
		private ModuleDescriptor activeDescriptor;

		/// <summary>
		/// Intended to be used when de-serializing from disk. Re-instantiates the last module that was active when the state was saved to disk.
		/// </summary>
		public void EnsureModuleConstructed() {
			// An index of -1 leaves no module.
			SelectModule(ActiveDescriptorIndex);
		}

		/// <summary>
		/// Calls all the module's Stop methods, including the poor module itself, thus help it to pass away.
		/// </summary>
		public void DestructModule() {
			Module = null;
		}

		/// <summary>
		/// Suspends only the current module, but still remembered, and unsuspends, when other modules are started.
		/// </summary>
		public void SuspendModule() {
			// The index and descriptor are kept, so SelectModule with the same index rebuilds the
			// module.
			IsModuleSuspended = true;
			DestructModule();
		}

		/// <summary>
		/// Completely suspends the whole module engine, so none of the modules are to be active and instantiated.
		/// </summary>
		public void SuspendEngine() {
			// Set before stopping, so any later SelectModule builds nothing.
			IsEngineSuspended = true;
			SuspendModule();
		}

		/// <summary>
		/// Gets a value indicating whether the module has been suspended, but can be un-suspended again by the engine.
		/// </summary>
		[XmlIgnore]
		public bool IsModuleSuspended { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the <see cref="Flash.EmrInterface.ModuleEngine"/> is suspended. When in suspended mode
		/// the only modules that will be called are Stop and Close.
		/// </summary>
		[XmlIgnore]
		public bool IsEngineSuspended { get; private set; }

		/// <summary>
		/// Only the module is suspended; the engine flag is left unchanged.
		/// </summary>
		internal void Close() {
			SuspendModule();
		}
	}
}
