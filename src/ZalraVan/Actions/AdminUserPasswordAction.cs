/*
 * Asks for the admin password in an alert with a secure text field and runs done only when
 * AuthenticationManager.AuthenticateLocally accepts it for the admin user name. A wrong password
 * shows a failure alert, and Cancel does nothing. The passwordTF field carries the text field from
 * the setup code to the Clicked handler.
 */
using System;
using UIKit;
using ZalraVan.BusinessLayer.Managers;
using CoreGraphics;

namespace ZalraVan.Actions
{
	/// <summary>
	/// Asks for the admin password and runs the action when it is right.
	/// </summary>
	public class AdminUserPasswordAction
	{
		UIViewController controller;
		Action done;
		UITextField passwordTF;

		public AdminUserPasswordAction (UIViewController controller, Action done)
		{
			this.controller = controller;
			this.done = done;
		}

		public void action()
		{
			// Ending editing first dismisses any keyboard on the calling screen before the alert
			// appears.
			controller.View.EndEditing (true);

			var passwordAlert = new UIAlertView () {
				Title = "Please enter the admin password",
				Message = "this line is hidden"
			};

			passwordAlert.Clicked += (object sender, UIButtonEventArgs buttonArgs) => 
			{
				// Ok is added before Cancel, so index 0 is Ok, and the Cancel index of 1 falls
				// through with no action.
				if (buttonArgs.ButtonIndex == 0)
				{
					if (AuthenticationManager.AuthenticateLocally (AuthenticationManager.ADMIN_USER_NAME, passwordTF.Text))
					{
						if (done != null)
							this.done ();
					} else {
						new UIAlertView ("Failed to Authenticate",  
							"Incorrect admin password provided, please try again", 
							null, 
							null,
							"Ok").Show ();
					}
				}
			};

			passwordAlert.AddButton ("Ok");
			passwordAlert.AddButton ("Cancel");
			passwordAlert.AlertViewStyle = UIAlertViewStyle.SecureTextInput;
			// GetTextField(0) comes after the style is set, because the default alert style has no
			// text field.
			passwordTF = passwordAlert.GetTextField (0);
			passwordTF.AutocorrectionType = UITextAutocorrectionType.No;
			passwordTF.AutocapitalizationType = UITextAutocapitalizationType.None;
			passwordAlert.Show ();
		}
	}
}
