/*
 * Routes unhandled exceptions to the user. Errors raised on the UI dispatcher are shown and marked
 * handled. Those reaching the AppDomain are logged through BesLogger and then shown. Either path
 * uses the main window's ShowUnhandledException when the main window is a MainWindow, and a plain
 * message box otherwise. The AppDomain handler is attached only once Startup runs.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SelraBex.Lib.Core;

namespace SelraBex
{
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var mainwindow = Current.MainWindow as MainWindow;
            if (mainwindow == null)
            {
                MessageBox.Show(e.Exception.Message, "Beklenmeyen bir hata oluştu!", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
            else
            {
                mainwindow.ShowUnhandledException(e.Exception.Message);
            }

            // Marking the exception handled keeps WPF from shutting the application down after the
            // error is reported.
            e.Handled = true;
        }


        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }


        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = e.ExceptionObject as Exception;
            // ExceptionObject is typed as object and may not be an Exception; such cases are
            // neither logged nor shown.
            if (exception == null)
                return;

            BesLogger.Instance.Error(exception, "Beklenmeyen bir hata oluştu!");

            // This handler can run off the UI thread, so the main window is used through the
            // dispatcher.
            Current.Dispatcher.Invoke(() =>
            {
                var mainwindow = Current.MainWindow as MainWindow;
                if (mainwindow == null)
                {
                    MessageBox.Show(exception.Message, "Beklenmeyen bir hata oluştu!", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
                else
                {
                    mainwindow.ShowUnhandledException(exception.Message);
                }
            });
        }
    }
}
