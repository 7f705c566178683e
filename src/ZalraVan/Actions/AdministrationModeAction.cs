using UIKit;
using ZalraVan.Views;

namespace ZalraVan.Actions
{
	/// <summary>
	/// Puts the settings screen into administration mode once the admin password is given.
	/// </summary>
	public class AdministrationModeAction
	{
		UIBarButtonItem sender;
		SettingsViewController settingsViewController;

		public AdministrationModeAction (UIBarButtonItem sender, SettingsViewController settingsViewController)
		{
			this.sender = sender;
			this.settingsViewController = settingsViewController;
		}

		public void action()
		{
			// Administration mode and the button title change only after the admin password is
			// accepted. Cancel or a wrong password leaves user mode as it was.
			new AdminUserPasswordAction (settingsViewController, () => {
				settingsViewController.AdministrationMode = true;
				settingsViewController.SetAdministrationView ();
				sender.Title = "User Mode";
			}).action ();
		}
	}
}
