/*
 * Provides the command set for configuration view models. Apply delegates to the view model,
 * GoHome cancels out of configuration, and Help opens help for the module by its name, from its
 * file's directory. The Help command is created on first use and cached.
 */
using System.IO;
using System.Windows.Input;
using Quaratro.Flash.Helpers;

namespace Quaratro.Flash.ViewModels
{
   public class ConfigurationCommandProperties : CommandProperties<ConfigurationViewModelBase>
   {
      private ICommand help;

      public ConfigurationCommandProperties(ConfigurationViewModelBase vm) : base(vm)
      {
      }

      protected override void ApplyExecute()
      {
         ViewModel.ApplyExecute();
      }

      protected override void GoHomeExecute()
      {
         ViewModel.ViewCommands.CancelFromConfiguration();
      }

      public ICommand Help
      {
         get
         {
            return help ?? (help = new Command(helpExecute));
         }
      }

      private void helpExecute()
      {
         Utilities.ShowHelp(Path.GetDirectoryName(ViewModel.ModuleDescriptor.FilePath), ViewModel.ModuleDescriptor.Name);
      }
   }
   }
