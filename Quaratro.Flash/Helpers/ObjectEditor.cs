/*
 * Edits a clone of a PropertyBag while leaving the original untouched. IsDirty compares each
 * XmlProperties value of Original and Current with object.Equals. Apply copies the clone's values
 * back onto the original.
 */
using System.Linq;
using System.Reflection;
using Quaratro.Framework.Core;

namespace Quaratro.Flash.Helpers
{
   public class ObjectEditor<T>
      where T : PropertyBag, new()
   {
      public ObjectEditor(T objectToEdit)
      {
         Original = objectToEdit;
         Current = (T)objectToEdit.Clone();
      }

      public T Original { get; private set; }
      public T Current { get; private set; }

      public bool IsDirty
      {
         get
         {
            return Original.XmlProperties.Any(p => !object.Equals(p.GetGetMethod().Invoke(Original, null), p.GetGetMethod().Invoke(Current, null)));
         }
      }

      public void Apply()
      {
         foreach (var p in Original.XmlProperties)
         {
            var value = p.GetGetMethod().Invoke(Current, null);
            // Here != compares object references, so a boxed value such as an int always counts as
            // changed and is written back; only values with identical references are skipped.
            if (p.GetGetMethod().Invoke(Original, null) != value)
               p.GetSetMethod().Invoke(Original, new[] { value });
         }
      }
   }
}
