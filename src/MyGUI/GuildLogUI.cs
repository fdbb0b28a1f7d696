/*
 * A full-screen window that shows the guild's log and refreshes it by polling the server. LogData
 * fills Time and Data from child XML elements. The constructor lays out the window and sends the
 * first request through Update. OnWindow sends another request once more than 15 seconds have
 * passed since the last one. It then joins all entries into one string and shows it in a
 * ScrollLabel. On_Guild_Log replaces the entries only on a successful reply with the matching
 * serial.
 */
using Data;
using System;
using System.Xml.Linq;
using UnityEngine;
namespace MyGUI
{
	public class GuildLogUI : WindowUIEx
	{
		public class LogData : DataBase
		{
			public DateTime Time;
			public string Data;
			public LogData()
			{
			}
			public LogData(XElement xml) : base(xml)
			{
			}
			/// <summary>
			/// Handles one child element by its name; elements with other names leave the fields
			/// unchanged.
			/// </summary>
			public override void ParseNode(XElement xml)
			{
				switch (xml.Name.ToString())
				{
				case "Time":
					this.Time = XmlExtension.DateTimeValue(xml);
					break;
				case "Data":
					this.Data = XmlExtension.StringValue(xml);
					break;
				}
			}
		}
		private Rect closeRect;
		private Rect blankRect;
		private Rect lineRect;
		private Rect boxFrameRect;
		/// <summary>
		/// Starts empty so OnWindow can build the text before the first reply arrives.
		/// </summary>
		private GuildLogUI.LogData[] logs = new GuildLogUI.LogData[0];
		private string serialNo;
		private float preTime;
		private ScrollLabel scrollLabel;
		public GuildLogUI()
		{
			Rect rect = default(Rect);
			rect.width = (float)Game.screenWidth;
			rect.height = (float)Game.screenHeight;
			rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
			rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
			this.Init(rect, "Guild Log");
			this.Update();
		}
		protected override void Init(Rect rect, string title)
		{
			base.Init(rect, title);
			this.closeRect = new Rect(base.client.width - 80f, base.client.height - 26f, 80f, 26f);
			this.blankRect = new Rect(0f, this.closeRect.y, this.closeRect.x - 4f, 26f);
			this.lineRect = new Rect(0f, this.closeRect.y - 8f, base.client.width, 4f);
			this.boxFrameRect = new Rect(0f, 0f, base.client.width, this.lineRect.y - 4f);
			this.scrollLabel = new ScrollLabel();
		}
		private void Update()
		{
			// The time is taken when the request is sent, so the next poll is due 15 seconds after
			// sending, not after the reply.
			this.preTime = Time.time;
			GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.On_Guild_Log);
			this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_Log, false, new object[0]);
		}
		protected void On_Guild_Log(GameEventArgs e)
		{
			if (e.cmd == GameCmd.Guild_Log && this.serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.On_Guild_Log);
				if (e.code == "0")
				{
					// On a nonzero code the previous entries stay on screen.
					this.logs = DataUtil.PareseArrayNode<GuildLogUI.LogData>(e.data.Element("GuildLog"), "row");
				}
			}
		}
		protected override void OnWindow(bool enabled)
		{
			// Checked before drawing, every frame.
			if (Time.time - this.preTime > 15f)
			{
				this.Update();
			}
			base.OnWindow(enabled);
			string text = string.Empty;
			GuildLogUI.LogData[] array = this.logs;
			for (int i = 0; i < array.Length; i++)
			{
				GuildLogUI.LogData logData = array[i];
				// Each entry becomes one line: a short date, four spaces, then the text. The whole
				// string is rebuilt every frame.
				text = string.Concat(new string[]
				{
					text,
					logData.Time.ToShortDateString(),
					"    ",
					logData.Data.ToNormal(),
					"\n"
				});
			}
			this.scrollLabel.OnGUI(this.boxFrameRect, text, new RectOffset(8, 8, 8, 8), this.frameStyle, this.textStyleL, enabled);
			GUI2X.Box(this.lineRect, string.Empty, this.lineStyle);
			GUI2X.Box(this.blankRect, string.Empty, this.blankStyle);
			GUI.enabled = enabled;
			if (SoundButton.OnGUI(this.closeRect, "Close", GUIStyles.button))
			{
				this.Close();
			}
		}
	}
}
