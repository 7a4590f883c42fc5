/*
 * Specializes ObjectEditor for SettingsStore, editing a clone of the given settings until Apply.
 */
using Quaratro.Flash.Helpers;

namespace Quaratro.Flash.Settings
{
   public class EditableSettingsStore : ObjectEditor<SettingsStore>
   {
      public EditableSettingsStore(SettingsStore settings) : base(settings)
      {
      }
   }
}
