using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Quaratro.Flash.EmrInterface;
using Quaratro.Flash.Properties;
using Quaratro.Flash.Views;
using Quaratro.Framework.Core;

namespace Quaratro.Flash
{
   /// <summary>
   /// The program's shared state: its folders, the command line, its window and the module engine.
   /// </summary>
   public static class Main
   {
      /// <summary>
      /// The settings folder that the setup action creates: CommonApplicationData\quaratro\Flash.
      /// </summary>
      public static string FolderFlash
      {
         get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "quaratro", "Flash"); }
      }

      /// <summary>
      /// The program folder, holding the Modules folder and the help files.
      /// </summary>
      public static string MainFolder
      {
         get { return AppDomain.CurrentDomain.BaseDirectory; }
      }

      /// <summary>
      /// Only the first running instance closes the module and writes the settings on exit.
      /// </summary>
      public static bool IsSingletonInstance { get; set; }

      // The window objects are held as object, so that this class also loads where WPF is
      // missing (the core's tests run under Mono).
      private static object mainWindow, mainFrame, splash;

      public static MainWindow MainWindow
      {
         get { return (MainWindow)mainWindow; }
         set { mainWindow = value; }
      }

      public static Frame MainFrame
      {
         get { return (Frame)mainFrame; }
         set { mainFrame = value; }
      }

      public static Splash Splash
      {
         get { return (Splash)splash; }
         set { splash = value; }
      }

      public static ModuleEngine ModuleEngine { get; set; }

      /// <summary>
      /// A parameter is a word on the command line, "minimized", or a word with a value,
      /// "PatientId=1234"; the name is matched without regard to case. Returns the value, an
      /// empty string for a word without one, or null when the parameter is absent.
      /// </summary>
      public static string GetCommandLineParameter(string name)
      {
         var values = (from arg in Environment.GetCommandLineArgs().Skip(1)
                       let separator = arg.IndexOf('=')
                       where string.Equals(separator < 0 ? arg : arg.Substring(0, separator), name, StringComparison.OrdinalIgnoreCase)
                       select separator < 0 ? string.Empty : arg.Substring(separator + 1)).ToList();
         if (values.Count > 1)
            throw new QuaratroException(string.Format(Resources.Main_GetCommandLineParameter_Command_line_parameter___0___occurs_more_than_once_, name), true);
         return values.FirstOrDefault();
      }

      /// <summary>
      /// Shows the main window; callable from any thread.
      /// </summary>
      public static void Display()
      {
         MainWindow.Dispatcher.Invoke(new Action(MainWindow.Display));
      }
   }
}
