namespace SelraBex
{
    /// <summary>
    /// The folder picker over System.Windows.Forms.FolderBrowserDialog, which shows no edit box and
    /// browses no shares.
    /// </summary>
    public class FolderBrowserDialog
    {
        public bool ShowEditBox { get; set; }
        public bool BrowseShares { get; set; }
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;

                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
