/*
 * Collects scale, stadiometer and popup error messages. The popup message falls back to the scale
 * error and then the stadiometer error, and any message at all counts as an error. Add merges
 * another status field by field with newline delimiters.
 */
using Quaratro.Flash.Helpers;
using Quaratro.Framework.Core;

namespace Quaratro.Flash.Devices
{
   public struct DeviceErrorStatus
   {
      public string ScaleError;
      public string StadiometerError;

      private string popupError;
      public string PopupError
      {
         get
         {
            // For example, with no popup message and ScaleError "A", PopupError returns "A"; with
            // all three null it returns null.
            return popupError ?? ScaleError ?? StadiometerError;
         }
         set
         {
            popupError = value;
         }
      }

      public bool IsError
      {
         get
         {
            return PopupError != null;
         }
      }

      internal void ThrowOnError()
      {
         if (IsError)
            throw new QuaratroException(PopupError);
      }

      /// <summary>
      /// Because this is a struct, Add changes only the variable it is called on, not a copy of it.
      /// Empty merge results are set back to null, so IsError and the fallback chain treat them as
      /// absent.
      /// </summary>
      public void Add(DeviceErrorStatus errorStatus)
      {
         Utilities.AddDelimitedTo(errorStatus.ScaleError, ref ScaleError, "\n");
         if (ScaleError == string.Empty)
            ScaleError = null;
         Utilities.AddDelimitedTo(errorStatus.StadiometerError, ref StadiometerError, "\n");
         if (StadiometerError == string.Empty)
            StadiometerError = null;
         // Reads the other status's popupError field rather than its PopupError property, so that
         // status's scale and stadiometer fallbacks are not copied into the popup message.
         Utilities.AddDelimitedTo(errorStatus.popupError, ref popupError, "\n");
         if (popupError == string.Empty)
            popupError = null;
      }
   }
}
