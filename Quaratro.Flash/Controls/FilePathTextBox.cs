/*
 * A text box whose template button opens a file dialog prefilled with the current text. The chosen
 * path replaces Text.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Quaratro.Flash.Controls
{
   [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
   public class FilePathTextBox : TextBox
   {
      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();
         // If the template has no PART_Button, the control works as a plain text box with no
         // browsing.
         var button = GetTemplateChild("PART_Button") as Button;
         if (button != null)
            button.Click += button_Click;
      }

      protected virtual void button_Click(object sender, RoutedEventArgs e)
      {
         // CheckFileExists false allows naming a file that does not exist yet. RestoreDirectory
         // puts back the current directory that App set at startup.
         var dlg = new OpenFileDialog
                      {
                         FileName = Text,
                         CheckFileExists = false,
                         RestoreDirectory = true
                      };
         if (dlg.ShowDialog() == true)
            Text = dlg.FileName;
      }
   }
}
