/*
 * Shows a full-screen list of the player's in-game friends. Each row has a race icon, the friend's
 * name, online state and level, plus the linked Game Center, Facebook and Twitter display names
 * where they are known. The constructor loads the three icons and copies the friend list once
 * through UpdateFriends. UpdateFriends also asks each logged-in social account to fetch names for
 * IDs that are not yet in that account's friends dictionary. OnWindow re-sorts the copy whenever
 * the timer reports true, draws rows through VList, and handles the Find and Close buttons. Rows
 * read the account dictionaries while drawing, so names that arrive later show up on a later
 * frame.
 */
using Core;
using Data;
using Data.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace MyGUI
{
	public class FriendsUI : WindowUIEx
	{
		private const string BTN_FIND = "Find";
		private const string BTN_CLOSE = "Close";
		public RaceIcon raceIcon = new RaceIcon();
		private List<UserData> friends;
		private VList list = new VList(40f, 1);
		private EquipData selectedEquip;
		/// <summary>
		/// Order must match the bool array passed to OnGUI_Bottom and the labels compared in
		/// OnWindow.
		/// </summary>
		private string[] btns = new string[]
		{
			"Find",
			"Close"
		};
		private Texture2D facebookIcon;
		private Texture2D twitterIcon;
		private Texture2D gameCenterIcon;
		private Timer timer = new Timer(1000);
		public FriendsUI() : base(new Rect(0f, 0f, (float)Game.screenWidth, (float)Game.screenHeight), "Friends in Game")
		{
			this.facebookIcon = (Texture2D)Resources.Load("icon/facebook", typeof(Texture2D));
			this.twitterIcon = (Texture2D)Resources.Load("icon/twitter", typeof(Texture2D));
			this.gameCenterIcon = (Texture2D)Resources.Load("icon/gameCenter", typeof(Texture2D));
			this.UpdateFriends();
			this.timer.Start();
		}
		private void UpdateFriends()
		{
			// Copies the dictionary values once; in this class it is called only from the
			// constructor, so friends added to userData later do not appear until a new window is
			// made.
			this.friends = new List<UserData>(GameData.gameData.userData.Friends.Values);
			// List.Sort with no comparer uses UserData's own comparison, so the row order is
			// whatever that type defines.
			this.friends.Sort();
			// Game Center and Twitter IDs go into sets, so a duplicate ID is requested only once.
			// Facebook needs only a flag because GetFriends takes no ID list.
			HashSet<string> unknownGameCenterIDs = new HashSet<string>();
			bool facebookFetchNeeded = false;
			HashSet<string> unknownTwitterIDs = new HashSet<string>();
			foreach (UserData current in this.friends)
			{
				if (!string.IsNullOrEmpty(current.GameCenterID) && !AccountData.gameCenter.friends.ContainsKey(current.GameCenterID))
				{
					unknownGameCenterIDs.Add(current.GameCenterID);
				}
				// Once the flag is set, the remaining Facebook checks are skipped.
				if (!facebookFetchNeeded && !string.IsNullOrEmpty(current.FacebookID) && !AccountData.facebook.friends.ContainsKey(current.FacebookID))
				{
					facebookFetchNeeded = true;
				}
				if (!string.IsNullOrEmpty(current.TwitterID) && !AccountData.twitter.friends.ContainsKey(current.TwitterID))
				{
					unknownTwitterIDs.Add(current.TwitterID);
				}
			}
			// Requests go out only for logged-in accounts; otherwise the name stays unknown and
			// that row simply omits the icon and label.
			if (unknownGameCenterIDs.Count > 0 && AccountData.gameCenter.Logined)
			{
				AccountData.gameCenter.GetFriendDatas(unknownGameCenterIDs.ToArray<string>());
			}
			if (facebookFetchNeeded && AccountData.facebook.Logined)
			{
				AccountData.facebook.GetFriends(false);
			}
			if (unknownTwitterIDs.Count > 0 && AccountData.twitter.Logined)
			{
				AccountData.twitter.GetFriendDatas(unknownTwitterIDs.ToArray<string>());
			}
		}
		protected override void OnWindow(bool enabled)
		{
			base.OnWindow(enabled);
			if (this.timer.Logic())
			{
				this.friends.Sort();
			}
			// The bottom 38 pixels are left for the button bar drawn by OnGUI_Bottom.
			Rect listRect = new Rect(0f, 0f, base.client.width, base.client.height - 38f);
			this.list.OnGUI<UserData>(enabled, listRect, this.friends, delegate(bool enabled2, Rect clip, Rect r1, UserData data)
			{
				// Tests the outer enabled, not enabled2, and converts the touch point into GUI
				// space before the hit test.
				if (enabled && GUITouch.IsClick && r1.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
				{
					new InfoRoleUI(data.RoleID).AddToPopup();
				}
				GUI2X.BeginGroup(r1, this.frameStyle);
				Rect position = new Rect(4f, 4f, 32f, 32f);
				this.raceIcon.OnGUI(position, data.Race);
				position.x = position.xMax + 6f;
				position.width = r1.width - position.x - 4f;
				GUI2X.Label(position, string.Concat(new string[]
				{
					data.RoleName,
					" (",
					data.Online ? "Online" : "Offline",
					")\nLv: ",
					data.Level.ToString()
				}), this.textStyleL);
				// Social names use two columns at 1/2 and 3/4 of the row width. For a 400-wide
				// row, icons sit at x=200 and x=300 and labels at x=220 and x=320, each 100 wide.
				// Game Center is top-left (y=4), Facebook below it (y=20), and Twitter at y=20 in
				// the right column.
				position.x = r1.width / 2f;
				position.y = 4f;
				position.width = 16f;
				position.height = 16f;
				Rect position2 = position;
				position2.x = position.xMax + 4f;
				position2.width = r1.width / 4f;
				string friendName;
				// Draws only when the account dictionary holds a non-empty name for this ID.
				if (!string.IsNullOrEmpty(data.GameCenterID) && AccountData.gameCenter.friends.TryGetValue(data.GameCenterID, out friendName) && !string.IsNullOrEmpty(friendName))
				{
					GUI2X.DrawTexture(position, this.gameCenterIcon);
					GUI2X.Label(position2, friendName, this.textStyleL);
				}
				position.y = 20f;
				position2.y = 20f;
				if (!string.IsNullOrEmpty(data.FacebookID) && AccountData.facebook.friends.TryGetValue(data.FacebookID, out friendName) && !string.IsNullOrEmpty(friendName))
				{
					GUI2X.DrawTexture(position, this.facebookIcon);
					GUI2X.Label(position2, friendName, this.textStyleL);
				}
				position.x = r1.width * 3f / 4f;
				position2.x = position.xMax + 4f;
				if (!string.IsNullOrEmpty(data.TwitterID) && AccountData.twitter.friends.TryGetValue(data.TwitterID, out friendName) && !string.IsNullOrEmpty(friendName))
				{
					GUI2X.DrawTexture(position, this.twitterIcon);
					GUI2X.Label(position2, friendName, this.textStyleL);
				}
				GUI2X.EndGroup();
			}, this.blankStyle);
			// Returns the label of the clicked button, or null when none was clicked.
			string text = this.OnGUI_Bottom(this.btns, new bool[]
			{
				enabled,
				enabled
			});
			if (text != null)
			{
				if (text == "Find")
				{
					new FindFriendsUI().AddToPopup();
					return;
				}
				if (text == "Close")
				{
					this.Close();
					return;
				}
			}
		}
	}
}
