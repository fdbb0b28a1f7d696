/*
 * Holds one action entry read from XML: its kind, phase, destination ids, start and end times and
 * team ids, plus display labels. ParseNode fills one field per recognised element name, and for
 * Action and Status it also sets the matching label. Element names it does not list are ignored.
 * TimeStr decides from the current kind and phase whether to show a countdown to ETime.
 */
using UnityEngine;
using Core;
using System.Xml.Linq;

namespace Data.Classes{
	public class ActionData : DataBase {
		/// <summary>
		/// Values count up from 0 in declaration order. Unkown is what a failed parse falls back
		/// to.
		/// </summary>
		public enum ActionType{
			None = 0,
			AttackCity, //攻城
			CaptureCity, //夺城
			DestroyCity, //破城
			ResTrans, //运输
			HeroSend, //武将调遣
			Against, //防守
			AttackDemon, //总攻打妖魔
			Team, //组队战斗
			HelpAgainst, //支援防守
			Training, //训练
			Money, //铜钱训练
			Unkown
		}

		public enum ActionStatus{
			None = 0,
			Go,
			Fight,
			Run, //敌人追赶
			Return, //进攻结束后返还
			Unkown
		}

		public new ActionType Action;
		public ActionStatus Status;
		public string DestName = string.Empty;
		public int DestMap;
		public int DestCity;
		public int DestDemon;
		/// <summary>
		/// Zero ticks, equal to DateTime.MinValue, until an STime or ETime element is parsed.
		/// </summary>
		public System.DateTime STime = new System.DateTime(0);
		public System.DateTime ETime = new System.DateTime(0);
		public string StatusStr = string.Empty;
		/// <summary>
		/// Starts as the label for ActionType.None, so an entry without an Action element still
		/// reads Idle.
		/// </summary>
		public string ActionStr = "Idle";
		public ActionData(){}
		public ActionData(XElement xml) : base(xml){}

		/// <summary>
		/// Training and Money always count down. The moving actions count down only while going or
		/// returning. Every other case, including an Unkown kind or status, gives an empty string.
		/// </summary>
		public string TimeStr{
			get{
				string timeStr = string.Empty;
				switch (Action){
				case ActionType.None:
				case ActionType.Against:
				case ActionType.AttackDemon:
				case ActionType.Team:
					timeStr = string.Empty;
					break;
				case ActionType.Training:
				case ActionType.Money:
					timeStr = TimeUtil.getTimeRemainingStr(ETime);
					break;
				case ActionType.AttackCity:
				case ActionType.CaptureCity:
				case ActionType.DestroyCity:
				case ActionType.ResTrans:
				case ActionType.HeroSend:
				case ActionType.HelpAgainst:
					switch (Status){
					case ActionStatus.None:
					case ActionStatus.Fight:
					case ActionStatus.Run:
						timeStr = string.Empty;
						break;
					case ActionStatus.Go:
					case ActionStatus.Return:
						timeStr = TimeUtil.getTimeRemainingStr(ETime);
						break;
					}
					break;
				}
				
				return timeStr;
			}
		}
		public int TeamRoomID;
		public int TeamWarID;
		
		/// <summary>
		/// Adds nothing to the base parsing.
		/// </summary>
		public override void Parse(XElement xml){
			base.Parse(xml);
		}
		
		public override void ParseNode(XElement xml){
			switch(xml.Name.ToString()){
				case "Action":
					try{
						// Enum.Parse is case-sensitive here and throws on empty or unknown names,
						// which fall back to Unkown. A numeric string such as 99 parses without
						// error to an undefined value, which then gets the default label below.
						Action = (ActionType)System.Enum.Parse(typeof(ActionType), xml.StringValue());
					}catch (System.Exception){
						Action = ActionType.Unkown;
					}

					switch (Action){
					case ActionType.None:
						ActionStr = "Idle";
						break;
					case ActionType.AttackCity:
						ActionStr = "Attack Base";
						break;
					case ActionType.CaptureCity:
						ActionStr = "Capture Base";
						break;
					case ActionType.DestroyCity:
						ActionStr = "Destroy Base";
						break;
					case ActionType.ResTrans:
						ActionStr = "Transport";
						break;
					case ActionType.HeroSend:
						ActionStr = "Dispatch";
						break;
					case ActionType.Against:
						ActionStr = "Defend";
						break;
					case ActionType.AttackDemon:
						ActionStr = "Attack Demon";
						break;
					case ActionType.Team:
						ActionStr = "Team";
						break;
					case ActionType.HelpAgainst:
						ActionStr = "Help Defense";
						break;
					case ActionType.Training:
						ActionStr = "Training";
						break;
					// Money shares the Training label.
					case ActionType.Money:
						ActionStr = "Training";
						break;
					default:
						ActionStr = "Unkown";
						break;
					}

					break;
				case "Status":
					try{
						Status = (ActionStatus)System.Enum.Parse(typeof(ActionStatus), xml.StringValue());
					}catch (System.Exception){
						Status = ActionStatus.Unkown;
					}
					
					// None gives an empty label, while Unkown and any undefined value show Error.
					switch (Status){
					case ActionStatus.None:
						StatusStr = string.Empty;
						break;
					case ActionStatus.Go:
						StatusStr = "Go";
						break;
					case ActionStatus.Fight:
						StatusStr = "Fight";
						break;
					case ActionStatus.Run:
						StatusStr = "Run";
						break;
					case ActionStatus.Return:
						StatusStr = "Return";
						break;
					default:
						StatusStr = "Error";
						break;
					}
					break;
				case "DestMap":
					DestMap = xml.Int32Value();
					break;
				case "DestCity":
					DestCity = xml.Int32Value();
					break;
				case "DestDemon":
					DestDemon = xml.Int32Value();
					break;
				case "DestName":
					DestName = xml.StringValue();
					break;
				case "STime":
					STime = xml.DateTimeValue();
					break;
				case "ETime":
					ETime = xml.DateTimeValue();
					break;
				case "TeamRoomID":
					TeamRoomID = xml.Int32Value();
					break;
				case "TeamWarID":
					TeamWarID = xml.Int32Value();
					break;
			}
		}
	}//class
}//namespace
