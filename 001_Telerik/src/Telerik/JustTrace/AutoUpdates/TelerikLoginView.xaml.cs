/*
 * Passes the email and password fields to the TelerikLoginViewModel in DataContext and recomputes
 * whether the service is allowed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telerik.JustTrace.AutoUpdates
{
  public partial class TelerikLoginView : UserControl
  {
    public TelerikLoginView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The password box's Password is not a dependency property, so it is copied into the view
    /// model by hand.
    /// </summary>
    private void accountPassword_PasswordChanged(object sender, RoutedEventArgs e)
    {
      var viewModel = DataContext as TelerikLoginViewModel;

      if (viewModel != null)
      {
        viewModel.Password = this.accountPassword.Password;
        viewModel.UpdatedAllowedService(this.accountEmail.Text, this.accountPassword.Password);
      }
    }

    /// <summary>
    /// Stays false until the first TextChanged has been seen, so that first change never opens the
    /// password panel.
    /// </summary>
    private bool emailChanged;

    private void accountEmail_TextChanged(object sender, TextChangedEventArgs e)
    {
      var viewModel = DataContext as TelerikLoginViewModel;

      if (viewModel != null)
      {
        if (!viewModel.ShowUseTelerikAccount && emailChanged)
        {
          viewModel.ShowPasswordPanel = true;
          viewModel.UpdatedAllowedService(this.accountEmail.Text, this.accountPassword.Password);
        }
        emailChanged = true;
      }
    }
  }
}
