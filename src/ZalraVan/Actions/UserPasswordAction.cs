/*
 * Asks for the current user's password in a secure-text alert and checks it locally against the
 * authenticated username, calling the supplied callback only on success and showing an error alert
 * on failure.
 */
using System;
using UIKit;
using ZalraVan.BusinessLayer.Managers;
using CoreGraphics;

namespace ZalraVan.Actions
{
	public class UserPasswordAction
	{
		UIBarButtonItem sender;
		Action done;

		/// <summary>
		/// Set each time action builds the alert; the click handler reads it to get the typed
		/// password.
		/// </summary>
		public UITextField UserPasswordTF {
			private set;
			get;
		}

		public UserPasswordAction (UIBarButtonItem sender, Action done)
		{
			this.sender = sender;
			this.done = done;
		}

		public UserPasswordAction(Action done)
		{
			this.done = done;
		}
			
		public void action()
		{
			var passwordAlert = new UIAlertView () {
				Title = "Please enter your password",
				Message = "this line is hidden"
			};

			passwordAlert.Clicked += (object sender2, UIButtonEventArgs buttonArgs) => 
			{
				// Index 0 is the Ok button, added first below; Cancel at index 1 does nothing.
				if (buttonArgs.ButtonIndex == 0)
				{
					var enteredPassword = UserPasswordTF.Text;

					if (AuthenticationManager.AuthenticateLocally(AuthenticationManager.Current.Username, enteredPassword))
					{
						if (done != null)
							this.done();
					} else {
						new UIAlertView ("Failed to Authenticate",  
							"Incorrect password provided, please try again", 
							null, 
							null,
							"Ok").Show ();
					}
				}
			};

			passwordAlert.AddButton ("Ok");
			passwordAlert.AddButton ("Cancel");
			// The secure style is set first so the alert has a text field at index 0 to fetch and
			// configure.
			passwordAlert.AlertViewStyle = UIAlertViewStyle.SecureTextInput;
			UserPasswordTF = passwordAlert.GetTextField (0);
			UserPasswordTF.AutocorrectionType = UITextAutocorrectionType.No;
			UserPasswordTF.AutocapitalizationType = UITextAutocapitalizationType.None;
			passwordAlert.Show ();
		}
	}
}
