using System;
using System.Globalization;
using System.Diagnostics;
using Quaratro.Flash.Helpers;
using Quaratro.Framework.Logging;
using System.Windows;
using System.Reflection;
using System.Windows.Markup;


namespace Quaratro.Flash.Views {
	public static class MessageBox {
		#region Show without rich text

		public static void Show(Exception ex) {
			Show(ex, MessageBoxKind.Warning);
		}

		public static bool? Show(Exception ex, MessageBoxKind kind) {

			Exception exception = ex;

			// Unwraps reflection, type-initializer and XAML wrappers so the dialog shows the
			// underlying cause; stops at the innermost of those if it has no inner exception.
			while((ex is TargetInvocationException
				|| ex is System.TypeInitializationException
				|| ex is XamlParseException
			  )
			  && ex.InnerException != null) {
				ex = ex.InnerException;
			}

			bool? dialogResult = MessageBox.Show(
				Quaratro.Flash.Helpers.Utilities.GetMessage(ex)
				, kind
			);

			#region write log
			int level = 0;
			// The log starts again from the outermost exception so every level, wrappers included,
			// is recorded.
			ex = exception;
			string logMessage = "";
			while(ex != null) {
				string levelEntry = string.Format(
					  CultureInfo.InvariantCulture
					, "Exception Level {0}:\n\n{1}\n\n{2}"
					, level++
					, Utilities.GetMessage(ex)
					, ex.StackTrace
				);
				levelEntry.AddAsLineTo(ref logMessage);
				ex = ex.InnerException;
			}///while_not_end
			// Fatal messages log as Critical, all others as Error.
			Log.Write(kind == MessageBoxKind.Fatal ?
				TraceEventType.Critical : TraceEventType.Error, logMessage);
			#endregion
			return dialogResult;

		}///show_exception_wpfmessagebox

		public static void Show(string s) {
			Show(s, MessageBoxKind.Warning);
		}
		#endregion

		#region With Rich Text
		public static bool? Show(string s, MessageBoxKind kind) {
			return MessageBox.Show(s, kind, false);
		}

		public static bool? Show(string s, MessageBoxKind kind, bool isUsingRichText) {
			// The dialog is created on the application dispatcher, as windows must be.
			var dlg = Application.Current.Dispatcher.Invoke(new Func<WindowMessageBox>(() => new WindowMessageBox(s, kind, isUsingRichText)));
			// While the main window is minimized, a caller on another thread waits until
			// DisplayEvent is signalled before showing the dialog; on the window's own thread,
			// which alone signals it, the dialog is shown at once.
			if(!Main.MainWindow.Dispatcher.CheckAccess() && Main.MainWindow.Dispatcher.Invoke(() => Main.MainWindow.WindowState) == WindowState.Minimized) {
				Main.MainWindow.Dispatcher.Invoke(new Action(delegate { }));
				Main.MainWindow.DisplayEvent.WaitOne();
			}

			// Shows the dialog on the application dispatcher so callers on other threads can use
			// it.
			return Application.Current.Dispatcher.Invoke(new Func<bool?>(dlg.ShowDialog));
		}

		/// <summary>
		/// Shows Confirmation MessageBox and returns true if user answers YES, false othewise
		/// </summary>
		/// <param name="s">Confirmation test</param>
		public static bool ShowConfirmation(string s) {
			var answer = MessageBox.Show(s, MessageBoxKind.Confirmation);
			// A dismissed dialog (null) counts as No.
			return answer ?? false;
		}

		#endregion
	}
}
