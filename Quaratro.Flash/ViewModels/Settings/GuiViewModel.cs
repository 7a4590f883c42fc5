/*
 * The view model behind the GUI settings page. It edits a clone of SettingsEngine.Settings through
 * EditableSettingsStore, so bound changes affect only that clone. Apply runs CheckErrors, copies
 * the clone onto the live settings and writes them, in that order. The font size is shown in
 * points but stored in pixels at 96 per inch. The unit lists pair each enum value with its display
 * name for combo boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quaratro.EmrContract.Measurements;
using Quaratro.Flash.Properties;
using Quaratro.Flash.Settings;
using Quaratro.Framework.Core;

namespace Quaratro.Flash.ViewModels.Settings
{
   internal class GuiViewModel : ViewModel<GuiViewModel.GuiCommandProperties>
   {
      #region Construction
      public GuiViewModel()
      {
         // The live settings stay unchanged until Apply; dirtiness is measured against this
         // snapshot.
         settings = new EditableSettingsStore(SettingsEngine.Settings);
      }
      #endregion
      #region Properties

      private readonly EditableSettingsStore settings;

      public SettingsStore Settings
      {
         get { return settings.Current; }
      }

      public int MeasurementFontSizePt
      {
         get
         {
            // Converts pixels to points: 16 px gives 16 × 72 / 96 = 12 pt.
            return (int)Math.Round(Settings.MeasurementFontSizePx * 72.0 / 96.0);
         }
         set
         {
            SetProperty(() =>
                        {
                           // Accepts 8 to 120 pt inclusive. Out-of-range values throw inside
                           // SetProperty with the value, minimum and maximum as format arguments.
                           if (value < 8)
                              throw new QuaratroException(string.Format(
                                 Resources.GuiViewModel_MeasurementFontSizePt_Too_small, value, 8, 120));
                           if (value > 120)
                              throw new QuaratroException(string.Format(
                                 Resources.GuiViewModel_MeasurementFontSizePt_Too_big, value, 8, 120));
                           // Converts points to pixels: 10 pt gives 13.33, stored as 13 px.
                           // Reading that back gives 9.75, displayed as 10 pt.
                           Settings.MeasurementFontSizePx = (int)Math.Round(value * 96.0 / 72.0);
                        }, "MeasurementFontSizePt", "MeasurementSample");
         }
      }
      public string MeasurementSample
      {
         get
         {
            // The sample shows either the single-character fraction or the spelled-out fraction,
            // following UseSingleCharacterFraction.
            return Settings.UseSingleCharacterFraction ? "5' 06 ⅜\"" : "5' 06 3/8\"";
         }
      }

      public List<KeyValuePair<string, MassUnit>> WeightUnitList
      {
         get
         {
            // Builds a new list on each read, with one entry per MassUnit value, in enum order.
            var list = from mu in Enum.GetValues(typeof(MassUnit)).Cast<MassUnit>()
                       select new KeyValuePair<string, MassUnit>(mu.GetName(), mu);
            return new List<KeyValuePair<string, MassUnit>>(list);
         }
      }

      public List<KeyValuePair<string, LengthUnit>> HeightUnitList
      {
         get
         {
            var list = from lu in Enum.GetValues(typeof(LengthUnit)).Cast<LengthUnit>()
                       select new KeyValuePair<string, LengthUnit>(lu.GetName(), lu);
            return new List<KeyValuePair<string, LengthUnit>>(list);
         }
      }
      protected override bool IsDirty
      {
         get { return settings.IsDirty; }
      }
      #endregion
      #region Other Methods

      public override string GetCaption(string propertyName)
      {
         // Looks for a page-specific resource caption first and falls back to the base caption
         // when none exists.
         return Resources.ResourceManager.GetString("GuiViewModel_Caption_" + propertyName) ?? base.GetCaption(propertyName);
      }

      #endregion
      #region ViewModel implementation
      protected override GuiCommandProperties NewCommandProperties
      {
         get
         {
            return new GuiCommandProperties(this);
         }
      }

      /// <summary>
      /// Command Properties
      /// </summary>
      public class GuiCommandProperties : SettingsBaseCommandProperties<GuiViewModel>
      {
         public GuiCommandProperties(GuiViewModel vm)
            : base(vm)
         {
         }


         /// <summary>
         /// If CheckErrors throws, nothing is copied to the live settings or written. Apply must
         /// run before Write, so that the copied values are what get saved.
         /// </summary>
         protected override void ApplyExecute()
         {
            ViewModel.CheckErrors();
            ViewModel.settings.Apply();
            SettingsEngine.Write();
            base.ApplyExecute();
         }

      }
      #endregion
   }
}
