/*
 * Turns property names into captions from a PropertyBag. A trailing underscore suppresses the
 * colon; for example, "Name" gives caption plus ":", and "Name_" gives the caption alone.
 */
using Quaratro.Framework.Core;

namespace Quaratro.Flash.ViewModels
{
   public class CaptionProvider
   {
      private readonly PropertyBag propertyBag;
      public CaptionProvider(PropertyBag propertyBag)
      {
         this.propertyBag = propertyBag;
      }
      public string this[string propertyName]
      {
         get
         {
            var caption = propertyBag.GetCaption(propertyName.TrimEnd('_'));
            return caption + (propertyName.EndsWith("_") ? "" : ":");
         }
      }
   }
}
