/*
 * Checks the settings password before the settings pages are opened. Setting Password stores the
 * entered text and compares it with the stored password. Ok repeats that comparison and navigates
 * to the settings only when it passes.
 */
using System.Windows.Input;
using Quaratro.Flash.Properties;
using Quaratro.Flash.Settings;
using Quaratro.Framework.Core;

namespace Quaratro.Flash.ViewModels.Settings
{
   internal class PasswordViewModel : ViewModel<PasswordViewModel.PasswordCommandProperties>
   {
      #region Properties
      /// <summary>
      /// Holds the last entered text even when the check rejects it, because the assignment runs
      /// before the check.
      /// </summary>
      private string password;

      public string Password
      {
         get
         {
            return password;
         }
         set
         {
            // The check runs inside SetProperty, so a wrong password surfaces as a
            // QuaratroException raised by the setter.
            SetProperty(() =>
                        {
                           password = value;
                           passwordCheck();
                        }, "Password");
         }
      }
      #endregion
      #region Other Methods

      public override string GetCaption(string propertyName)
      {
         // Looks for a password-page resource caption first and falls back to the base caption.
         return Resources.ResourceManager.GetString("PasswordViewModel_Caption_" + propertyName) ?? base.GetCaption(propertyName);
      }

      #endregion

      #region Private Methods

      private void passwordCheck()
      {
         // A plain string comparison: case-sensitive, with no trimming.
         if (Password != SettingsEngine.Settings.Password)
            throw new QuaratroException(Resources.PasswordViewModel_passwordCheck_The_password_isn_t_correct_);
      }

      #endregion

      #region ViewModel implementation
      protected override PasswordCommandProperties NewCommandProperties
      {
         get
         {
            return new PasswordCommandProperties(this);
         }
      }

      /// <summary>
      /// Command Properties
      /// </summary>
      public class PasswordCommandProperties : SettingsBaseCommandProperties<PasswordViewModel>
      {
         private ICommand ok;

         public PasswordCommandProperties(PasswordViewModel vm)
            : base(vm)
         {
         }

         #region Ok command
         /// <summary>
         /// Ok Command
         /// </summary>
         public ICommand Ok
         {
            get
            {
               // Created on first use and cached.
               return ok ?? (ok = new Command(okExecute));
            }
         }

         /// <summary>
         /// The check runs again because a rejected entry still sits in the password field. The
         /// exception then stops GotoSettings from running.
         /// </summary>
         private void okExecute()
         {
            ViewModel.passwordCheck();
            ViewModel.ViewCommands.GotoSettings();
         }


         #endregion
      }
      #endregion
   }
}
