/*
 * Lets a WPF PasswordBox, whose Password can't be bound, join two-way binding through an attached
 * Password property. Setting Attach to true subscribes to the box's PasswordChanged and LostFocus
 * events, which copy the typed text into the attached property; setting it back to false
 * unsubscribes. In the other direction, a new bound value is written into the box only when it
 * differs from what the box holds.
 */
using System.Windows;
using System.Windows.Controls;
using PoweredBy.Common.Utils;

namespace PoweredBy.BA.Helpers;

internal class PasswordHelper
{
	public static readonly DependencyProperty PasswordProperty =
		DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordHelper), new FrameworkPropertyMetadata(PasswordPropertyChanged) { BindsTwoWayByDefault = true });

	public static readonly DependencyProperty AttachProperty =
		DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

	private static readonly DependencyProperty IsUpdatingProperty =
		DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordHelper));

	public static string GetPassword(DependencyObject dp)
	{
		return (string)dp.GetValue(PasswordProperty);
	}

	public static bool ValidatePassword(string password)
	{
		return PasswordChecker.ValidatePassword(password);
	}

	public static void SetPassword(DependencyObject dp, string value)
	{
		dp.SetValue(PasswordProperty, value);
	}

	public static void SetAttach(DependencyObject dp, bool value)
	{
		dp.SetValue(AttachProperty, value);
	}

	public static bool GetAttach(DependencyObject dp)
	{
		return (bool)dp.GetValue(AttachProperty);
	}

	private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
	{
		// The cast throws if Attach is set on anything other than a PasswordBox.
		var passwordBox = (PasswordBox)sender;

		if ((bool)e.NewValue)
		{
			passwordBox.LostFocus += PasswordControllChanged;
			passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
		}

		if ((bool)e.OldValue)
		{
			passwordBox.LostFocus -= PasswordControllChanged;
			passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
		}
	}

	private static void PasswordControllChanged(object sender, RoutedEventArgs e)
	{
		var passwordBox = (PasswordBox)sender;
		SetPassword(passwordBox, passwordBox.Password);
	}

	private static void PasswordPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
	{
		var passwordBox = (PasswordBox)dp;
		var newPassword = (string)e.NewValue;

		// Skips the write when the change came from the box itself, where the values already
		// match.
		if (passwordBox.Password != newPassword)
		{
			passwordBox.Password = newPassword;
		}
	}

	private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
	{
		if (sender is PasswordBox passwordBox)
		{
			passwordBox.SetValue(IsUpdatingProperty, true);
			SetPassword(passwordBox, passwordBox.Password);
			passwordBox.SetValue(IsUpdatingProperty, false);
		}
	}
}
