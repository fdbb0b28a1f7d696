/*
 * Shows a full-screen quest window with quest and daily tabs, plus a share tab when the
 * environment enables it. Task tabs request the task list of one type through GetTaskList.
 * On_My_TaskList matches the reply by serial number, unsubscribes, and hands the CurTask element
 * to Update. Update filters the rows, restores the remembered selection and starts the refresh
 * timer that OnWindow polls to request the list again. Take and Complete send commands whose
 * successful replies trigger a fresh list request, while the share tab lists saved user events and
 * opens a share popup for the chosen entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Data;
using Data.Classes;

namespace MyGUI
{
	public class TaskUI : WindowUIEx
	{
		/// <summary>
		/// City sent with the task submit command; chosen once in the constructor.
		/// </summary>
		private int cityID;
		private Core.Timer timer;
		/// <summary>
		/// Selected tab index: 0 quest, 1 daily, 2 share when that tab exists; OnWindow compares it
		/// with the previous frame's value to detect a tab change.
		/// </summary>
		private int btnInt;
		private string[] gridStrings;
		private Rect btnGridRect;
		private Rect boxFrameRect;
		private Rect lineRect;
		private Rect blankRect2;
		private Rect descRect;
		private Rect destRect;
		private Rect prizeRect;
		private ScrollLabel descLabel;
		private ScrollLabel destLabel;
		private ScrollLabel prizeLabel;
		private List<TaskData> tasks;
		private TaskData selectedTask;
		/// <summary>
		/// Remembered selection for each task type, kept across refreshes so a periodic reload
		/// keeps the same row highlighted; 0 means nothing selected.
		/// </summary>
		private int selectedNewerID;
		private int selectedDayID;
		private TaskIcon icon;
		
		/// <summary>
		/// Serial of the latest list request; replies carrying any other serial are ignored by
		/// On_My_TaskList.
		/// </summary>
		private string taskListSeriaNo;
		/// <summary>
		/// Type of the last requested list; Update filters rows by it and timer refreshes reuse it.
		/// </summary>
		private TaskResData.TaskTypeEnum selectedType;
		/// <summary>
		/// Serial shared by the take and submit commands, each handler comparing its reply against
		/// it.
		/// </summary>
		private string serialNo;

		private VList list;
		private GUIStyle listItemStyle;
		
		/// <summary>
		/// Share tab selection: the entry ID, its looked-up event data and the raw saved fields.
		/// </summary>
		private int selectedShareID;
		private UserEventResData selectUserEventResData;
		private List<string> selectShareData;
		
		public TaskUI(int cityID)
		{
			this.mono = true;
			// A non-positive cityID falls back to the user's main city.
			this.cityID = cityID > 0 ? cityID : GameData.gameData.userData.MainCityID;
			
			Rect windowRect = new Rect();
			windowRect.width = Game.screenWidth;
			windowRect.height = Game.screenHeight;
			// The window is screen-sized, so both offsets work out to 0.
			windowRect.x = Mathf.FloorToInt((Game.screenWidth - windowRect.width) / 2);
			windowRect.y = Mathf.FloorToInt((Game.screenHeight - windowRect.height) / 2);
			Init(windowRect, "Quest Log");

			// The window opens on the quest tab, so its list is requested at once.
			GetTaskList(TaskResData.TaskTypeEnum.Newer);
		}
		
		protected override void Init(Rect rect, string title)
		{
			base.Init(rect, title);

			// Copy of frameStyle whose on-state background marks the selected list row.
			listItemStyle = new GUIStyle(frameStyle);
			listItemStyle.onNormal.background = (Texture2D)Resources.Load("gui/window/frame_selected");
			
			btnInt = 0;
			icon = new TaskIcon();
			descLabel = new ScrollLabel();
			destLabel = new ScrollLabel();
			prizeLabel = new ScrollLabel();
			list = new VList(40, 1);
			timer = new Core.Timer(5 * 1000);
			tasks = new List<TaskData>();
			
			// The share tab is offered only when the environment flag OpenKeepShare is set.
			if (GameData.gameData.envData.Params.OpenKeepShare)
			{
				gridStrings = new string[]
					{
						"Quest",
						"Daily",
						"Share"
					};
			}
			else
			{
				gridStrings = new string[]
					{
						"Quest",
						"Daily"
					};
			}
			// Each tab takes 84 pixels including a 4-pixel gap, so three tabs give 3 * 84 - 4 =
			// 248; blankRect2 fills the rest of the strip.
			btnGridRect = new Rect(0, 0, gridStrings.Length * 84 - 4, 26);
			blankRect2 = new Rect(btnGridRect.xMax + 4, 0, client.width - btnGridRect.xMax - 4, btnGridRect.height);
			
			// Separator line sits 8 pixels above the 26-pixel button row at the bottom.
			lineRect = new Rect(0, client.height - 26 - 8, client.width, 4);

			// List frame is 168 wide, right-aligned, running from under the tabs to 4 pixels above
			// the separator.
			boxFrameRect = new Rect(0, btnGridRect.yMax + 4, 168, 0);
			boxFrameRect.x = client.width - boxFrameRect.width;
			boxFrameRect.height = lineRect.y - 4 - boxFrameRect.y;

			// Left column stacks description (110 high), objective (48 high) and rewards, which
			// takes whatever height remains down to the separator, with 4-pixel gaps.
			descRect = new Rect(0, btnGridRect.yMax + 4, 0, 110);
			descRect.width = boxFrameRect.x - 4 - descRect.x;
			
			destRect = new Rect(descRect.x, descRect.y + descRect.height + 4, descRect.width, 48);
			
			prizeRect = new Rect(descRect.x, destRect.y + destRect.height + 4, descRect.width, 0);
			prizeRect.height = lineRect.y - 4 - prizeRect.y;
		}
		
		public bool Update(XElement xml)
		{
			tasks = DataUtil.PareseArrayNode<TaskData>(xml, "row")
				.Where(item => item.ResData.TaskType == selectedType)
				.ToList();

			switch (selectedType)
			{
				case TaskResData.TaskTypeEnum.Newer:
					// Keep the previous selection if that task is still present; otherwise fall
					// back to the first row and remember its ID, or 0 when the list is empty.
					selectedTask = tasks.FirstOrDefault(item => item.ResID == selectedNewerID);
					if (selectedTask == null)
					{
						selectedTask = tasks.FirstOrDefault(item => item.ResData.TaskType == TaskResData.TaskTypeEnum.Newer);
						selectedNewerID = selectedTask != null ? selectedTask.ResID : 0;
					}
					break;
				case TaskResData.TaskTypeEnum.Day:
					selectedTask = tasks.FirstOrDefault(item => item.ResID == selectedDayID);
					if (selectedTask == null)
					{
						selectedTask = tasks.FirstOrDefault(item => item.ResData.TaskType == TaskResData.TaskTypeEnum.Day);
						selectedDayID = selectedTask != null ? selectedTask.ResID : 0;
					}
					break;
			}
			
			// The timer is started only after a successful list reply, so the next refresh is
			// scheduled from the latest load.
			timer.Start();
			
			return true;
		}
		
		protected override void OnWindow(bool enabled)
		{
			// When the timer fires, the same task type is requested again.
			if (timer.Logic())
			{
				GetTaskList(this.selectedType);
			}

			base.OnWindow(enabled);

			int last_btnInt = btnInt;
			Rect buttonRect = new Rect();

			GUI.enabled = enabled;
			btnInt = SoundGrid.OnGUI(btnGridRect, btnInt, gridStrings, gridStrings.Length,
				GUIStyles.button);
			GUI.enabled = true;

			GUI2X.Box(lineRect, string.Empty, lineStyle);
			GUI2X.Box(blankRect2, string.Empty, blankStyle);

			// A tab change empties the list, clears the selection and resets all scroll positions;
			// the share tab clears its own selection instead of requesting tasks.
			if (last_btnInt != btnInt) //Changing of Tab!
			{
				tasks = new List<TaskData>();
				selectedTask = null;
				destLabel.scrollPosition = 0;
				descLabel.scrollPosition = 0;
				prizeLabel.scrollPosition = 0;

				switch (btnInt)
				{
					case 0:
						GetTaskList(TaskResData.TaskTypeEnum.Newer);
						break;
					case 1:
						GetTaskList(TaskResData.TaskTypeEnum.Day);
						break;
					case 2:
						selectUserEventResData = null;
						selectedShareID = 0;
						selectShareData = null;
						break;
				}
			}

			switch (btnInt)
			{
				case 0:
				case 1:
					//Common Tasks
					TaskDataOnGUI(selectedTask, enabled);

					//Task List
					list.OnGUI<TaskData>(
						enabled,
						boxFrameRect,
						tasks,
						(enabled2, clip, r, data) =>
						{
							GUI2X.BeginGroup(r);
							GUI.enabled = enabled;

							if (SoundToggle.OnGUI(
								new Rect(0, 0, r.width, r.height),
								selectedNewerID == data.ResID || selectedDayID == data.ResID,
								string.Empty,
								listItemStyle
							))
							{
								switch (selectedType)
								{
									case TaskResData.TaskTypeEnum.Newer:
										selectedNewerID = data.ResID;
										selectedTask = data;
										break;
									case TaskResData.TaskTypeEnum.Day:
										selectedDayID = data.ResID;
										selectedTask = data;
										break;
								}
							}

							GUI.enabled = true;

							// Row icon is picked by the task's status value.
							icon.OnGUI(new Rect(4, 4, 32, 32), (int)data.Status);
							GUI2X.Label(new Rect(40, 4, r.width - 44, 32), data.Name,
								textStyleM);

							GUI2X.EndGroup();
						},
						blankStyle
					);
					
					buttonRect = new Rect(client.width - 80, client.height - 26, 80, 26);
					
					GUI.enabled = enabled;
					
					// Close also requires enabled, not only GUI.enabled.
					if (SoundButton.OnGUI(buttonRect, "Close", GUIStyles.button) && enabled)
					{
						this.Close();
					}

					//btnSubmit
					buttonRect.x -= buttonRect.width + 4;
					// Complete is clickable only for a selected task whose status is Finsh;
					// nothing is sent while cmdLock is set.
					GUI.enabled = enabled && selectedTask != null && selectedTask.Status == TaskData.StatusType.Finsh;
					if (SoundButton.OnGUI(buttonRect, "Complete", GUIStyles.button) && !GameData.gameData.cmdLock)
					{
						// The handler is attached before sending so the reply is caught; it
						// detaches itself once its serial matches.
						GameData.gameData.OnSendCmdReturn += On_My_TaskSubmit;
						serialNo = GameData.gameData.SendCmd(GameCmd.My_TaskSubmit, true,
							selectedTask.ResID, this.cityID);
					}

					//btnAccept
					buttonRect.x -= buttonRect.width + 4;
					// Take is clickable only for a selected task whose status is New.
					GUI.enabled = enabled && selectedTask != null && selectedTask.Status == TaskData.StatusType.New;
					if (SoundButton.OnGUI(buttonRect, "Take", GUIStyles.button) && !GameData.gameData.cmdLock)
					{
						GameData.gameData.OnSendCmdReturn += On_My_TaskGet;
						serialNo = GameData.gameData.SendCmd(GameCmd.My_TaskGet, true, selectedTask.ResID);
					}
					break;
				case 2:
					//User share
					if (SaveData.saveData.UserEvent != null && SaveData.saveData.UserEvent.Count > 0)
					{
						//User share list
						list.OnGUI<List<string>>(
							enabled,
							boxFrameRect,
							SaveData.saveData.UserEvent.Values.ToList(),
							(enabled2, clip, r, data) =>
							{
								GUI2X.BeginGroup(r);
								GUI.enabled = enabled;

								// Saved share fields: index 0 is the share ID, index 1 goes to
								// ShareUI as its first argument and index 2 is the label; a null
								// or empty entry gives ID 0.
								int shareID = data != null && data.Count > 0 ? int.Parse(data[0]) : 0;
								if (SoundToggle.OnGUI(
									new Rect(0, 0, r.width, r.height),
									selectedShareID == shareID,
									string.Empty,
									listItemStyle
								))
								{
									selectedShareID = shareID;
									// If the ID has no event entry, selectUserEventResData becomes
									// null and no description is drawn.
									GameData.gameData.envData.EnvUserEvent.TryGetValue(selectedShareID, out selectUserEventResData);
									selectShareData = data;
								}

								GUI.enabled = true;

								icon.OnGUI(new Rect(4, 4, 32, 32), 1);
								GUI2X.Label(new Rect(40, 4, r.width - 44, 32), data != null && data.Count > 2 ? data[2] : string.Empty,
									textStyleM);

								GUI2X.EndGroup();
							},
							blankStyle
						);
					}
					else
					{
						GUI2X.Box(boxFrameRect, string.Empty, blankStyle);
					}

					Rect descFrameRect = new Rect(0, boxFrameRect.y, boxFrameRect.x - 4, boxFrameRect.height);
					//User share description
					if (selectUserEventResData != null)
					{
						// The hint's {Point} placeholder is replaced with the event's point value.
						descLabel.OnGUI(
							descFrameRect,
							selectUserEventResData.Hint.Replace("{Point}", selectUserEventResData.Point.ToString()),
							new RectOffset(8, 8, 8, 8),
							frameStyle, textStyleL, enabled
						);
					}
					else
					{
						GUI2X.Label(descFrameRect, string.Empty, frameStyle);
					}

					buttonRect = new Rect(client.width - 80, client.height - 26, 80, 26);

					GUI.enabled = enabled;

					if (SoundButton.OnGUI(buttonRect, "Close", GUIStyles.button) && enabled)
					{
						this.Close();
					}
					
					//btnShare
					buttonRect.x -= buttonRect.width + 4;
					// Share needs a selected ID and at least two fields, because field 1 is parsed
					// for the popup.
					GUI.enabled = enabled && selectedShareID > 0 && selectShareData != null && selectShareData.Count > 1;
					if (SoundButton.OnGUI(buttonRect, "Share", GUIStyles.button) &&
					    !GameData.gameData.cmdLock)
					{
						// The third and fourth arguments are true when the entry contains no
						// "Facebook" or "Twitter" field; the callback clears the share selection.
						new Share.ShareUI(
                            int.Parse(selectShareData[1]),
							int.Parse(selectShareData[0]),
                            selectShareData.Any(item => item.Equals("Facebook")) == false,
                            selectShareData.Any(item => item.Equals("Twitter")) == false,                        
							c =>
							{
								selectUserEventResData = null;
								selectShareData = null;
								selectedShareID = 0;
							}
							).AddToPopup();
						
					}
					break;
			}
			
			GUI.enabled = true;
			
			// buttonRect holds the leftmost button here; the filler spans from x = 0 to 4 pixels
			// left of it, e.g. width 800 puts Take at 552 and the filler at 548 wide.
			buttonRect.width = buttonRect.x - 4;
			buttonRect.x = 0;
			GUI2X.Box(buttonRect, string.Empty, blankStyle);
			
		}
		
		/// <summary>
		/// Draws the description, objective and rewards panes; with no task only the headings are
		/// shown.
		/// </summary>
		protected void TaskDataOnGUI(TaskData taskData, bool enabled)
		{
			if (taskData != null)
			{
				descLabel.OnGUI(
					descRect,
					"Description:\n" + taskData.ResData.Desc,
					new RectOffset(8, 8, 8, 8),
					frameStyle, textStyleL, enabled
				);

				String destDesc = taskData.ResData.DestDesc;
				// Progress placeholders are filled in, e.g. "Win {DestValue}/{DestMaxValue}" with
				// 3 and 10 becomes "Win 3/10".
				destDesc = destDesc.Replace("{DestValue}", taskData.Value.ToString());
				destDesc = destDesc.Replace("{DestMaxValue}", taskData.MaxValue.ToString());
				destLabel.OnGUI(
					destRect,
					"Objective:\n" + destDesc,
					new RectOffset(8, 8, 8, 8),
					bannerStyle, textStyleL, enabled
				);

				prizeLabel.OnGUI(
					prizeRect,
					"Rewards:\n" + taskData.ResData.PrizeDesc,
					new RectOffset(8, 8, 8, 8),
					bannerStyle, textStyleL, enabled
				);
			}
			else
			{
				descLabel.OnGUI(
					descRect,
					"Description:\n",
					new RectOffset(8, 8, 8, 8),
					frameStyle, textStyleL, enabled
				);

				destLabel.OnGUI(
					destRect,
					"Objective:\n",
					new RectOffset(8, 8, 8, 8),
					bannerStyle, textStyleL, enabled
				);

				prizeLabel.OnGUI(
					prizeRect,
					"Rewards:\n",
					new RectOffset(8, 8, 8, 8),
					bannerStyle, textStyleL, enabled
				);
			}
		}
		
		protected void GetTaskList(TaskResData.TaskTypeEnum type)
		{
			// The type is set before sending so the reply is filtered against the requested type.
			this.selectedType = type;

			GameData.gameData.OnSendCmdReturn += On_My_TaskList;
			// The task type is sent by its enum name, e.g. "Newer".
			taskListSeriaNo = GameData.gameData.SendCmd(GameCmd.My_TaskList, false, 
				Enum.GetName(typeof(TaskResData.TaskTypeEnum), type));
		}

		protected void On_My_TaskList(GameEventArgs e)
		{
			if (taskListSeriaNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= On_My_TaskList;

				// Only code "0" updates the list; any other code keeps the current rows.
				if (e.code == "0")
				{
					this.Update(e.data.Element("CurTask"));
				}
			}
		}

		protected void On_My_TaskGet(GameEventArgs e)
		{
			if (serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= On_My_TaskGet;

				if (e.code == "0")
				{
					// After a successful take, the list is reloaded to show the new status.
					GetTaskList(this.selectedType);
				}
			}
		}

		protected void On_My_TaskSubmit(GameEventArgs e)
		{
			if (serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= On_My_TaskSubmit;

				if (e.code == "0")
				{
					// After a successful submit, the list is reloaded for the same type.
					GetTaskList(this.selectedType);
				}
			}
		}

		public override void Close()
		{
			base.Close();
			// Detaches the list handler so a pending list reply no longer updates the closed
			// window.
			GameData.gameData.OnSendCmdReturn -= On_My_TaskList;
		}
	}
}
