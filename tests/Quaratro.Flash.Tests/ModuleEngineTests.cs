using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using Quaratro.EmrContract;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.EmrInterface;
using Quaratro.Flash.Settings;
using Quaratro.Framework.Core;
using Quaratro.Framework.Core.GuiAttributes;
using Xunit;

namespace Quaratro.Flash.Tests
{
    /// <summary>
    /// The module jobs (add a package, select it, send a measurement, receive a patient, configure
    /// it) with the FolderExchange stand-in module, loaded from a Modules folder as the program
    /// loads it.
    /// </summary>
    public class ModuleEngineTests : IDisposable
    {
        private const string ModuleClass = "FolderExchange.FolderExchangeModule";

        // The stand-in's build output, beside the tests' own (bin/<configuration>/net48) in the
        // same configuration.
        private static readonly string StubOutput = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "FolderExchange", "bin",
            Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))), "net48");

        private static readonly string Package = Path.Combine(StubOutput, "FolderExchange.sem.zip");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own root with its own
        /// Modules and settings folders.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ModuleEngineTests-" + Guid.NewGuid().ToString("N"));
        private readonly string modulesFolder;
        private readonly string exchangeFolder;
        private readonly ModuleEngine engine;

        public ModuleEngineTests()
        {
            // PersistorConfiguration.Folder is static. The module's exchange folder lies under it,
            // so it must be set before the engine is used.
            PersistorConfiguration.Folder = Directory.CreateDirectory(Path.Combine(root, "Flash")).FullName;
            modulesFolder = Path.Combine(root, "Modules");
            exchangeFolder = Path.Combine(PersistorConfiguration.Folder, "FolderExchange");
            engine = new ModuleEngine { ModulesFolder = modulesFolder };
        }

        public void Dispose()
        {
            // The module is stopped before the folders it uses are deleted.
            engine.DestructModule();
            Directory.Delete(root, true);
        }

        [Fact]
        public void AddAssembly_UnpacksPackageIntoDatedFolder_AndTakesDllDirectly()
        {
            var today = DateTime.Today.ToString("yyyy-MM-dd");

            var first = engine.AddAssembly(Package).Single();
            // Adding the same package again on the same day goes to a folder with the suffix _1
            // and does not overwrite the first.
            var again = engine.AddAssembly(Package).Single();
            var dll = Path.Combine(StubOutput, "FolderExchange.sem.dll");
            // A dll is taken where it lies. It is neither copied nor given a dated folder.
            var direct = engine.AddAssembly(dll).Single();
            // Archivers write a folder as an entry of its own.
            var withFolder = Path.Combine(root, "WithFolder.sem.zip");
            using (var zip = ZipFile.Create(withFolder))
            {
                zip.BeginUpdate();
                zip.AddDirectory("help");
                zip.Add(new StaticDiskDataSource(dll), "FolderExchange.sem.dll");
                zip.CommitUpdate();
            }
            // A folder entry in the zip must be unpacked as a folder and not refused.
            var fromFolders = engine.AddAssembly(withFolder).Single();

            Assert.Equal(Path.Combine(modulesFolder, "FolderExchange_" + today, "FolderExchange.sem.dll"), first.FilePath);
            Assert.True(File.Exists(first.FilePath));
            Assert.Equal("Folder exchange", first.Name);
            Assert.Equal("Protocol: Folder exchange | Version 1 | Vendor: Stand-in", first.Description);
            Assert.Equal(ModuleClass, first.ClassName);
            Assert.Equal(Path.Combine(modulesFolder, "FolderExchange_" + today + "_1", "FolderExchange.sem.dll"), again.FilePath);
            Assert.Equal(new ModuleDescriptor(first.Name, dll, ModuleClass, first.Description), direct);
            Assert.True(Directory.Exists(Path.Combine(Path.GetDirectoryName(fromFolders.FilePath), "help")));
            // Three folders: the package twice and the zip with a folder. The direct dll adds
            // none.
            Assert.Equal(3, Directory.GetDirectories(modulesFolder).Length);
        }

        [Theory]
        [InlineData("NoDll.sem.zip", "readme.txt")]
        [InlineData("Outside.sem.zip", "../Outside.sem.dll")]
        [InlineData("Text.sem.dll", null)]
        [InlineData("NoModule.sem.zip", "NoModule.sem.dll")]
        public void AddAssembly_RefusesWhatHoldsNoModule(string fileName, string entryName)
        {
            // Installed first, to show that a refused file leaves an installed module untouched.
            var installed = engine.AddAssembly(Package).Single();
            var path = Path.Combine(root, fileName);
            if (entryName == null)
            {
                File.WriteAllText(path, "no assembly");
            }
            else
            {
                // A zip entry holds an assembly without a module (the radio driver stand-in), or other bytes.
                using (var zip = ZipFile.Create(path))
                {
                    zip.BeginUpdate();
                    // Entries named .dll get the bytes of an assembly without a module; other
                    // entries get the package's zip bytes, which hold no dll.
                    zip.Add(new StaticDiskDataSource(entryName.EndsWith(".dll") ? typeof(Quaratro.Wireless.HeightReading).Assembly.Location : Package), entryName);
                    zip.CommitUpdate();
                }
            }

            // ToList runs the whole enumeration inside the lambda, so a throw raised while
            // enumerating is the one caught.
            Assert.Throws<QuaratroException>(() => engine.AddAssembly(path).ToList());
            // An entry whose path climbs out of the target folder must not be written outside it.
            Assert.False(File.Exists(Path.Combine(root, "Outside.sem.dll")));
            Assert.True(File.Exists(installed.FilePath));
            // A refused package leaves no dated folder behind.
            Assert.False(Directory.Exists(Path.Combine(modulesFolder, "NoModule_" + DateTime.Today.ToString("yyyy-MM-dd"))));
        }

        [Fact]
        public void SelectedModule_SendsMeasurement_AndHandsOnThePatientDroppedOrRequested()
        {
            engine.SetDescriptorList(engine.AddAssembly(Package));
            engine.SelectModule(0);
            var module = engine.Module;
            // The patient event is awaited with TryTake and a timeout, so it may arrive on another
            // thread after the file is dropped.
            var patients = new BlockingCollection<Patient>();
            module.PatientFromEmr += (sender, e) => patients.Add(e.Patient);

            module.SendMeasurement(new Measurement(new Mass("70.5"), new Length(1.753), new Patient { Id = "42", Surname = "Doe" }));
            File.WriteAllText(Path.Combine(exchangeFolder, "patient.txt"), "Id=7\nSurname=Roe\nFirstName=Jane\nDateOfBirth=1980-02-29\nGender=Female\n");

            Assert.Equal(ModuleClass, module.GetType().FullName);
            var sent = File.ReadAllLines(Directory.GetFiles(exchangeFolder, "measurement-*.txt").Single());
            Assert.Contains("Id=42", sent);
            Assert.Contains("Surname=Doe", sent);
            // Weight is written with two decimals and height with three.
            Assert.Contains("Weight=70.50 kg", sent);
            Assert.Contains("Height=1.753 m", sent);
            Patient dropped;
            Assert.True(patients.TryTake(out dropped, 5000), "no patient from the dropped file");
            Assert.Equal("Id: 7, Name: Roe, Jane, Date of birth: 1980-02-29, Gender: Female", dropped.ToString());
            Assert.True(module.SupportsRequestCurrentPatient);
            module.RequestCurrentPatient();
            // RequestCurrentPatient hands on the last patient received again. Take waits without a
            // timeout.
            Assert.Equal(dropped.ToString(), patients.Take().ToString());
        }

        [Fact]
        public void ModuleMessage_ReachesStatusText()
        {
            engine.SetDescriptorList(engine.AddAssembly(Package));
            engine.SelectModule(0);

            engine.Module.SendMeasurement(new Measurement(new Mass("70.5"), null, null));

            // A module message must reach the static status text of the main view model.
            Assert.Equal("Measurement sent.", Quaratro.Flash.ViewModels.MainViewModel.StaticStatusText);
        }

        [Fact]
        public void SuspendAndEnsure_StopAndRebuildTheModuleByTheirRules()
        {
            engine.SetDescriptorList(engine.AddAssembly(Package));
            engine.SelectModule(0);
            var first = engine.Module;
            var messages = new ConcurrentQueue<string>();
            first.MessageFromModule += (sender, e) => messages.Enqueue(e.UserMessage);

            // Selecting the index already active keeps the same instance.
            engine.SelectModule(0);
            Assert.Same(first, engine.Module);

            // SuspendModule stops and releases the module but keeps the active index, so it can be
            // rebuilt.
            engine.SuspendModule();
            Assert.Null(engine.Module);
            Assert.Contains("Folder exchange stopped.", messages);
            Assert.True(engine.IsModuleSuspended);
            Assert.Equal(0, engine.ActiveDescriptorIndex);

            // Rebuilding gives a new instance.
            engine.EnsureModuleConstructed();
            Assert.NotNull(engine.Module);
            Assert.NotSame(first, engine.Module);
            Assert.False(engine.IsModuleSuspended);

            // Once the engine is suspended, EnsureModuleConstructed builds nothing.
            engine.SuspendEngine();
            engine.EnsureModuleConstructed();
            Assert.Null(engine.Module);
            Assert.True(engine.IsModuleSuspended);
            Assert.True(engine.IsEngineSuspended);
            // Only one descriptor is listed, so index 1 is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => engine.SelectModule(1));
        }

        [Fact]
        public void Engine_SurvivesSettingsWriteAndFreshRead_AndRebuildsTheModule()
        {
            // The settings file lies in the per-test folder set in the constructor.
            SettingsEngine.PersistorSettings = new Persistor<SettingsStore>("FlashSettings.xml");
            SettingsEngine.Settings.ModuleEngine = engine;
            engine.SetDescriptorList(engine.AddAssembly(Package));
            engine.SelectModule(0);
            SettingsEngine.Write();
            // Stopped here so that only the engine read back below builds a module.
            engine.DestructModule();

            // A new persistor reads FlashSettings.xml again.
            SettingsEngine.PersistorSettings = new Persistor<SettingsStore>("FlashSettings.xml");
            var read = SettingsEngine.Settings.ModuleEngine;
            Assert.NotSame(engine, read);
            Assert.Equal(engine.DescriptorList, read.DescriptorList);
            Assert.Equal(0, read.ActiveDescriptorIndex);
            // Descriptors and the active index are stored, but the module is not. It is built only
            // on EnsureModuleConstructed.
            Assert.Null(read.Module);

            read.EnsureModuleConstructed();
            try
            {
                read.Module.SendMeasurement(new Measurement(null, new Length(1.8), null));
                Assert.Single(Directory.GetFiles(exchangeFolder, "measurement-*.txt"));
            }
            finally
            {
                // Dispose stops only the engine field, so the module of the engine read back is
                // stopped here.
                read.DestructModule();
            }
        }

        [Fact]
        public void Configuration_LaysOutTheExchangeFolder_AndTheRebuiltModuleUsesIt()
        {
            engine.SetDescriptorList(engine.AddAssembly(Package));
            engine.SelectModule(0);
            var descriptor = engine.DescriptorList[0];
            var otherFolder = Path.Combine(root, "Other");

            // As the General settings page configures a module: the module is stopped, its
            // attribute's configuration is built and its GUI properties are laid out and saved.
            engine.DestructModule();
            // The attribute is read from the installed copy, the file the engine loads the module
            // from.
            var attribute = (EmrModuleAttribute)Assembly.LoadFile(descriptor.FilePath).GetType(descriptor.ClassName)
                .GetCustomAttributes(typeof(EmrModuleAttribute), false).Single();
            // ConfigurationLinkType must have a parameterless constructor. Its persistor holds the
            // module's settings.
            var persistor = (IPersistor)attribute.ConfigurationLinkType.GetConstructor(Type.EmptyTypes).Invoke(null);
            var folderProperty = persistor.Data.GuiProperties.Single();
            Assert.True(folderProperty.IsDefined(typeof(GuiFolderAttribute), false));
            // The default exchange folder is the FolderExchange folder under
            // PersistorConfiguration.Folder.
            Assert.Equal(exchangeFolder, folderProperty.GetValue(persistor.Data));
            folderProperty.SetValue(persistor.Data, otherFolder);
            persistor.Write();

            // A module built after the write reads the new folder.
            engine.EnsureModuleConstructed();
            engine.Module.SendMeasurement(new Measurement(new Mass("80"), null, null));

            Assert.Single(Directory.GetFiles(otherFolder, "measurement-*.txt"));
        }
    }
}
