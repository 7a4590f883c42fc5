using System;

namespace Quaratro.Flash
{
   public static class EnumExtensions
   {
      /// <summary>
      /// The name of the enum value, e.g. "Warning" for SourceLevels.Warning.
      /// </summary>
      public static string GetName(this Enum value)
      {
         return Enum.GetName(value.GetType(), value);
      }
   }
}
