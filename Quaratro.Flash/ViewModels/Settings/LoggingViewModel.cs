/*
 * Lets the user edit the logging configuration through an ObjectEditor, whose current object is
 * exposed for binding and whose dirty state drives IsDirty. The two list properties pair each enum
 * value with a resource caption for selection lists. Applying validates the edits, shows a wait
 * cursor, applies and saves them, and, when the log file name changed, waits for the logging
 * system to report a different file listener before restoring the cursor and logging the change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using Quaratro.Flash.Helpers;
using Quaratro.Flash.Properties;
using Quaratro.Framework.Logging;

namespace Quaratro.Flash.ViewModels.Settings
{
	internal class LoggingViewModel : ViewModel<LoggingViewModel.LoggingCommandProperties>
	{
		private readonly ObjectEditor<LoggingConfiguration> configurationEditor;

		public LoggingViewModel()
		{
			configurationEditor = new ObjectEditor<LoggingConfiguration>(new LoggingConfiguration());
			LoggingConfiguration = configurationEditor.Current;
		}

		public LoggingConfiguration LoggingConfiguration
		{
			get;
			private set;
		}

		/// <summary>
		/// Built anew on each read; captions come from GetCaption with a "MinimumSeverity_" prefix
		/// before the value's name.
		/// </summary>
		public List<KeyValuePair<string, SourceLevels>> MinimumSeverityList
		{
			get
			{
				return
					new List<KeyValuePair<string, SourceLevels>>(
						((SourceLevels[])Enum.GetValues(typeof(SourceLevels))).Select(
							sl => new KeyValuePair<string, SourceLevels>(GetCaption("MinimumSeverity_" + sl.GetName()), sl))
						);
			}
		}

		public List<KeyValuePair<string, RollInterval>> RollIntervalList
		{
			get
			{
				return
					new List<KeyValuePair<string, RollInterval>>(
						((RollInterval[])Enum.GetValues(typeof(RollInterval))).Select(
							interval => new KeyValuePair<string, RollInterval>(GetCaption("RollInterval_" + interval.GetName()), interval))
						);
			}
		}

		protected override bool IsDirty
		{
			get { return configurationEditor.IsDirty; }
		}

		public override string GetCaption(string propertyName)
		{
			// ResourceManager.GetString returns null for a missing key, so captions without a
			// "LoggingViewModel_Caption_" entry fall back to the base lookup.
			return Resources.ResourceManager.GetString("LoggingViewModel_Caption_" + propertyName) ?? base.GetCaption(propertyName);
		}

		protected override LoggingCommandProperties NewCommandProperties
		{
			get { return new LoggingCommandProperties(this); }
		}

		public class LoggingCommandProperties : SettingsBaseCommandProperties<LoggingViewModel>
		{
			public LoggingCommandProperties(LoggingViewModel vm)
				: base(vm)
			{
			}

			/// <summary>
			/// Also reached through Ok, which runs this and then navigates home. Validation runs
			/// before the cursor changes or anything is applied.
			/// </summary>
			protected override void ApplyExecute()
			{
				ViewModel.LoggingConfiguration.CheckErrors();

				ViewModel.ViewCommands.CursorWait();

				string desc = null;
				TraceListener previousTraceListener = null;

				// Only a file name change captures the old listener and sets desc; desc being
				// non-null later selects the closing log line.
				if (ViewModel.configurationEditor.Current.FileName != ViewModel.configurationEditor.Original.FileName)
				{
					// Without this capture the listener stays null, and the wait loop ends on its
					// first check whenever any listener exists.
					previousTraceListener = getCurrentTraceListener();

					desc = String.Format(CultureInfo.InvariantCulture, "log file location from \"{0}\" to \"{1}\"",
						ViewModel.configurationEditor.Original.FileName,
						ViewModel.configurationEditor.Current.FileName);

					Log.Info("Changing " + desc);
				}

				// The editor is applied before its original object is saved, so the saved object
				// includes the edits.
				ViewModel.configurationEditor.Apply();
				ViewModel.configurationEditor.Original.Save();

				// Waits up to 20 seconds, in one second steps, for the logging system to swap in a
				// new file listener after a file change. With no file change the previous listener is
				// null and any existing listener ends the loop at once.
				for (int i = 0; i < 20; i++)
				{
					if (previousTraceListener != getCurrentTraceListener())
						break;

					Thread.Sleep(1000);
				}

				// Restored after the wait whether or not the listener changed within the 20
				// seconds.
				ViewModel.ViewCommands.CursorNormal();

				if (desc != null)
					Log.Info("Changed " + desc);

				base.ApplyExecute();
			}

			/// <summary>
			/// Looks up the rolling flat file listener on the "General" trace source and unwraps a
			/// ReconfigurableTraceListenerWrapper, so the comparison uses the inner listener rather
			/// than the wrapper. Any exception is logged and null returned.
			/// </summary>
			private static TraceListener getCurrentTraceListener()
			{
				try
				{
					var tl = Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Writer.TraceSources["General"].Listeners.FirstOrDefault(d => d.Name == LoggingConfiguration.RollingFlatFileTraceListenerName);

					var reconfigurableTraceListenerWrapper = tl as ReconfigurableTraceListenerWrapper;

					return reconfigurableTraceListenerWrapper != null ? reconfigurableTraceListenerWrapper.InnerTraceListener : tl;
				}
				catch (System.Exception ex)
				{
					Log.Error(ex);
				}

				return null;
			}
		}
	}
}
