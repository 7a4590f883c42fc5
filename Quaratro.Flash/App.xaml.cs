/*
 * Keeps Flash to a single running instance and forwards a patient id from later launches to it. A
 * second launch writes its PatientId command-line value into a file in the Flash folder and shuts
 * down. The first instance watches that folder for the file, reads and deletes it, and puts the id
 * into the main page on the UI thread. The class also installs handlers for unhandled exceptions
 * and sets the UI language from the current culture. On exit, only the first instance closes the
 * module engine and writes the settings.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Quaratro.Flash.Views;
using Quaratro.Framework.Core;
using Quaratro.Framework.Logging;

namespace Quaratro.Flash
{
   public partial class App : IDisposable
   {
      /// <summary>
      /// Both instances build the same file name from a fixed GUID string, so the second instance
      /// knows where to write and the watcher knows which single file to filter on.
      /// </summary>
      private static readonly string fileNamePatientId = Guid.Parse("5FE78D27-B63C-4fae-984F-625AF0FF8270").ToString();
      private static readonly string fullFilePathPatientId = Path.Combine(Quaratro.Flash.Main.FolderFlash, fileNamePatientId);
      private FileSystemWatcher fileSystemWatcher;

      /// <summary>
      /// The handlers are attached in the constructor, so they are in place before Run and
      /// OnStartup execute.
      /// </summary>
      public App()
      {
         AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
         DispatcherUnhandledException += App_DispatcherUnhandledException;
      }

      /// <summary>
      /// Only ApplicationException-derived errors are shown and marked handled.
      /// TargetInvocationException is excluded explicitly because it also derives from
      /// ApplicationException. Any other exception stays unhandled and ends up in
      /// CurrentDomain_UnhandledException.
      /// </summary>
      private static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
      {
         if (e.Exception is ApplicationException &&
             !(e.Exception is System.Reflection.TargetInvocationException))
         {
            Views.MessageBox.Show(e.Exception);
            e.Handled = true;
         }
      }

      private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         // ExceptionObject need not be an Exception, so in that case the raw object is logged as
         // fatal and shown in the plain WPF message box.
         var exception = e.ExceptionObject as Exception;
         if (exception == null)
         {
            var message = "Unknown Exception Object " + e.ExceptionObject;
            Log.Fatal(message);
            System.Windows.MessageBox.Show(message);
         }
         else
            Views.MessageBox.Show(exception, MessageBoxKind.Fatal);
         // The process is terminated right after the message is shown.
         Environment.Exit(0);
      }

      protected override void OnStartup(StartupEventArgs e)
      {
         // Makes relative paths resolve against the executable's folder, whatever folder the
         // program was launched from.
         Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
         var currentProcess = Process.GetCurrentProcess();
         // The count includes this process, so more than one means another Flash instance is
         // already running.
         if (Process.GetProcessesByName(currentProcess.ProcessName).Length > 1)
         {
            var patientId = Quaratro.Flash.Main.GetCommandLineParameter("PatientId");
            if (patientId != null)
            {
               // Deleting a leftover file first makes the write create a new file, which raises
               // the Created event the watcher listens for; overwriting an existing file would
               // not.
               if (File.Exists(fullFilePathPatientId))
               {
                  Log.Debug("There is already a PatientId file existing. This will be deleted.");
                  File.Delete(fullFilePathPatientId);
               }
               File.WriteAllText(fullFilePathPatientId, patientId);
            }
            // Returning here skips the rest of startup, including base.OnStartup, for the second
            // instance.
            Shutdown();
            return;
         }
         // OnExit reads this flag, so that only the first instance closes the engine and saves
         // settings.
         Quaratro.Flash.Main.IsSingletonInstance = true;
         Log.Info("Flash is starting");
         PersistorConfiguration.Folder = Quaratro.Flash.Main.FolderFlash;
         fileSystemWatcher = new FileSystemWatcher(Quaratro.Flash.Main.FolderFlash, fileNamePatientId);
         fileSystemWatcher.Created += fileSystemWatcher_Created;
         fileSystemWatcher.EnableRaisingEvents = true;

         // Overriding the default Language for every FrameworkElement makes bindings format
         // numbers and dates with the current culture instead of WPF's default language.
         FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
         Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
         base.OnStartup(e);
      }

      /// <summary>
      /// Runs on a watcher thread, not the UI thread. The file is read and deleted here, and the id
      /// is marshalled to the UI with Dispatcher.Invoke. Any failure, such as the file still being
      /// locked, is only logged.
      /// </summary>
      private static void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
      {
         try
         {
            // after the event was fired we should wait a little bit to get the right content of the file we want to read.
            Thread.Sleep(50);

            var patientId = File.ReadAllText(fullFilePathPatientId);
            File.Delete(fullFilePathPatientId);

            Quaratro.Flash.Main.MainFrame.Dispatcher.Invoke(new Action<string>(setPatientId), patientId);
         }
         catch (Exception ex)
         {
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Error reading file from Patient Id watcher:\n{0}", ex.Message));
         }
      }

      /// <summary>
      /// Runs on the UI thread. If the frame is not showing PageMain, the id is discarded with an
      /// error log.
      /// </summary>
      private static void setPatientId(string patientId)
      {
         var pageMain = Quaratro.Flash.Main.MainFrame.Content as PageMain;
         if (pageMain != null)
         {
            pageMain.txtPatientId.Text = patientId;
            Quaratro.Flash.Main.Display();
         }
         else
            Log.Error("PageMain not available for receiving PatientId");
      }

      /// <summary>
      /// Second instances skip the engine and settings work because they never set
      /// IsSingletonInstance.
      /// </summary>
      protected override void OnExit(ExitEventArgs e)
      {
         if (Quaratro.Flash.Main.IsSingletonInstance)
         {
            Quaratro.Flash.Main.ModuleEngine.Close();
            Quaratro.Flash.Settings.SettingsEngine.Write();
         }
         Log.Info("Flash is exiting");
         base.OnExit(e);
      }

      /// <summary>
      /// Releases the watcher once; calling Dispose again finds the field null and does nothing.
      /// </summary>
      public void Dispose()
      {
         if (fileSystemWatcher != null)
         {
            fileSystemWatcher.Dispose();
            fileSystemWatcher = null;
         }
         GC.SuppressFinalize(this);
      }
   }
}
