using System.Windows;
using SelraBex.Lib.Core;
using MahApps.Metro.Controls;

namespace SelraBex
{
    /// <summary>
    /// Asks for the proxy credentials that the BES service calls use.
    /// </summary>
    public partial class ProxySettingsDialog : MetroWindow
    {
        public ProxySettingsDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            BesParams.ProxyUserName = TxtUserName.Text;
            BesParams.ProxyPassword = TxtPassword.Password;
            DialogResult = true;
        }
    }
}
