/*
 * Small centred window with Facebook and Twitter buttons; each fetches friends when already logged
 * in and starts a login otherwise. It subscribes to command replies at construction. On a
 * My_SNSInfo reply it shows the new-friend count in a message box and closes, and Close removes
 * the subscription.
 */
using Data;
using UnityEngine;

namespace MyGUI
{
	public class FindFriendsUI : WindowUIEx
	{
		private Texture2D facebookIcon;
		private Texture2D twitterIcon;
		public FindFriendsUI()
			: base(new Rect((Game.screenWidth - 200) >> 1, (Game.screenHeight - 160) >> 1, 200, 160), "Option")
		{
			facebookIcon = Resources.Load("icon/facebook", typeof(Texture2D)) as Texture2D;
			twitterIcon = Resources.Load("icon/twitter", typeof(Texture2D)) as Texture2D;
			GameData.gameData.OnSendCmdReturn += gameData_OnSendCmdReturn;
		}

		void gameData_OnSendCmdReturn(GameEventArgs args)
		{
			if (args.cmd == GameCmd.My_SNSInfo)
			{
				// Reads SNSInfo/AddCount from the reply data.
				int count = args.data.ElementOrDefault("SNSInfo").ElementOrDefault("AddCount").Int32Value();
				MessageBox.Show(count + " new friend(s) found!", null, null, "OK");
				Close();
			}
		}

		public override void Close()
		{
			base.Close();
			GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;
		}

		protected override void OnWindow(bool enabled)
		{
			base.OnWindow(enabled);
			GUI.enabled = enabled;
			Rect contentRect = new Rect(0, 0, client.width, 12);
			GUI2X.Label(contentRect, "Find your friends via:", textStyleL);
			contentRect.height = 32;
			contentRect.y += 16;
			if (SoundButton.OnGUI(contentRect, "Facebook", GUIStyles.button))
			{
				if(AccountData.facebook.Logined)
				{
					AccountData.facebook.GetFriends(true);
				}
				else
				{
					AccountData.facebook.Login(null);
				}
			}
			// The icon is drawn after the button so it appears on top, near the button's left
			// edge.
			GUI2X.DrawTexture(new Rect(contentRect.x + 8, contentRect.y + 6, 20, 20), facebookIcon);
			contentRect.y += 36;
			if (SoundButton.OnGUI(contentRect, "Twitter", GUIStyles.button))
			{
				if(AccountData.twitter.Logined)
				{
					AccountData.twitter.GetFriends(true);
				}
				else
				{
					AccountData.twitter.Login(null);
				}
			}
			GUI2X.DrawTexture(new Rect(contentRect.x + 8, contentRect.y + 6, 20, 20), twitterIcon);

			string result = OnGUI_Bottom(new string[] { "Close" }, new bool[] { enabled });
			if (result == "Close")
			{
				Close();
			}
		}
	}
}
