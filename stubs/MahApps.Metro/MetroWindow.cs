// Stand-in for the MahApps.Metro package, which no registry here serves: only the window and the
// message dialog that SelraBex's windows call, over plain WPF.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public static class DialogManager
    {
        public static MessageDialogResult ShowModalMessageExternal(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative)
        {
            var buttons = style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            var result = MessageBox.Show(window, message, title, buttons);

            return result == MessageBoxResult.Cancel ? MessageDialogResult.Negative : MessageDialogResult.Affirmative;
        }
    }
}
