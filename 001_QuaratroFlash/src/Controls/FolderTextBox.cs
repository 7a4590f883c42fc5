using System.Windows;
using System.Windows.Controls;

namespace Quaratro.Flash.Controls
{
   [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
   public class FolderTextBox : TextBox
   {
      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();
         // Without PART_Button the control acts as a plain TextBox.
         var button = GetTemplateChild("PART_Button") as Button;
         if (button != null)
            button.Click += button_Click;
      }

      private void button_Click(object sender, RoutedEventArgs e)
      {
         using (var dlg = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = Text })
         {
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
               Text = dlg.SelectedPath;
         }
      }
   }
}
