/*
 * Serves as the custom entry point. It first shows a static splash image, then creates the Splash
 * window on its own STA background thread with its own dispatcher. It waits until that window
 * exists, fades out the static image and runs the App.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Quaratro.Flash.Views;

namespace Quaratro.Flash
{
   public class AppSplashHelper
   {
      private static ManualResetEvent resetSplashCreated;
      private static Thread splashThread;

      [STAThread]
      public static void Main()
      {
         var splash = new SplashScreen("/Resources/quaratro.png");
         splash.Show(false);

         resetSplashCreated = new ManualResetEvent(false);
         splashThread = new Thread(showSplash);
         splashThread.SetApartmentState(ApartmentState.STA);
         // As a background thread, the splash thread does not keep the process alive after the App
         // exits.
         splashThread.IsBackground = true;
         splashThread.Name = "Splash Screen";
         splashThread.Start();
         // Blocks until showSplash has assigned Main.Splash, so App never starts while that
         // property is still unset.
         resetSplashCreated.WaitOne();

         // The argument is in ticks: 20000 ticks equal 2 ms of fade-out.
         splash.Close(new System.TimeSpan(20000));
         var app = new App();
         app.InitializeComponent();
         app.Run();
      }

      private static void showSplash()
      {
         Quaratro.Flash.Main.Splash = new Splash();
         Quaratro.Flash.Main.Splash.Show();
         resetSplashCreated.Set();
         // Pumps messages for the Splash window on this thread; without it the window would not
         // render or respond.
         Dispatcher.Run();
      }
   }
}
