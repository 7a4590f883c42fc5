using System.Windows;

namespace Quaratro.Flash.Controls
{
   /// <summary>
   /// A FilePathTextBox whose button opens the folder dialog.
   /// </summary>
   public class FolderTextBox : FilePathTextBox
   {
      protected override void button_Click(object sender, RoutedEventArgs e)
      {
         using (var dlg = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = Text })
         {
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
               Text = dlg.SelectedPath;
         }
      }
   }
}
