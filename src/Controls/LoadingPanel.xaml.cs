/*
 * Defines an overlay control whose state lives in four dependency properties, so the hosting
 * window can bind them: whether the overlay shows, a main text, a secondary text and a command for
 * closing it. The properties hold no logic of their own: the control's XAML reads them, and the
 * CLR wrappers only pass values through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelraBex.Controls
{
    /// <summary>
    /// Lies over the window while IsLoading is true. Its inner bindings point at the control
    /// itself, so the four properties stay bound through the window's DataContext.
    /// </summary>
    public partial class LoadingPanel : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is false and a change triggers no callback.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(LoadingPanel));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(LoadingPanel));

        public static readonly DependencyProperty SubMessageProperty =
            DependencyProperty.Register(nameof(SubMessage), typeof(string), typeof(LoadingPanel));

        public static readonly DependencyProperty ClosePanelCommandProperty =
            DependencyProperty.Register(nameof(ClosePanelCommand), typeof(ICommand), typeof(LoadingPanel));

        /// <summary>
        /// Bindings set the value through SetValue directly and bypass this wrapper, so any logic
        /// added to the setter would not run for bound values.
        /// </summary>
        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public string SubMessage
        {
            get => (string)GetValue(SubMessageProperty);
            set => SetValue(SubMessageProperty, value);
        }

        public ICommand ClosePanelCommand
        {
            get => (ICommand)GetValue(ClosePanelCommandProperty);
            set => SetValue(ClosePanelCommandProperty, value);
        }

        public LoadingPanel()
        {
            InitializeComponent();
        }
    }
}
