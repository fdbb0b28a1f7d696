/*
 * Shows a small popup describing one resource, placed at a given x and shifted back if it would
 * pass the right screen edge. The constructor picks the bottom buttons from the resource type and
 * the player's state. OnWindow draws the description and acts on the clicked label. Get More opens
 * a purchase dialog for crystal or gas, or the store for C. Recover opens a confirmation for
 * refilling action points.
 */
using UnityEngine;
using Data;
using Data.Classes;
using System.Collections.Generic;

namespace MyGUI
{
	public class InfoResUI : WindowUIEx
	{
		public enum ResType
		{
			Crystal = 0,
			Gas,
			Gold,
			Supply,
			ActionPoint,
			C,
		}

		/// <summary>
		/// Indexed by (int)ResType, so the order must match the enum.
		/// </summary>
		public string[] descs = new string[]
		{
			"Crystal is a valuable resource, we use Crystal to build constructions, produce soldiers or do some research.",
			"Gas is a little more rare than Crystal, we use Gas to build constructions, produce soldiers or do some research, too.",
			"Gold is the foundation of tech research and other use.",
			"Supply(Sup) is the limit number of your army. You need more supply to produce new unit.",
			"You need Action Point(AP) to start a battle. Attack enemy or player would cost Action Point. ",
			"C is use for value-added service. You have to top up your iTunes account for C.",
		};

		private ResType type;

		private const string BTN_GET_MORE = "Get More";
		private const string BTN_CLOSE = "Close";
		private const string BTN_RECOVER = "Recover";

		private string[] btns1 = 
		{
			BTN_GET_MORE,
			BTN_CLOSE,
		};

		private string[] btns2 =
		{
			BTN_CLOSE,
		};

		private string[] btns3 =
		{
			BTN_RECOVER,
			BTN_CLOSE,
		};
		
		private string[] btns;

		public InfoResUI (ResType type, float x) : base (new Rect (x, 30, 200, 140), type.ToString ())
		{
			this.type = type;

			// Example: x 700, width 200 and screen 800 give xMax 900, so x moves left by 100 to
			// 600.
			if (rect.xMax > Game.screenWidth)
				rect.x -= rect.xMax - Game.screenWidth;

			switch (type)
			{
			case InfoResUI.ResType.Crystal:
			case InfoResUI.ResType.Gas:
				// Crystal and gas offer Get More only when the current city's OldRoleID is not
				// positive.
				btns = GameData.gameData.userData.CurCity.OldRoleID > 0? btns2 : btns1;
				break;
			case InfoResUI.ResType.ActionPoint:
				// Recover is offered only below the maximum, so the cost formula below always sees
				// at least one missing point.
				btns = GameData.gameData.userData.ActionValue < GameData.gameData.userData.MaxActionValue? btns3 : btns2;
				break;
			case InfoResUI.ResType.Gold:
			case InfoResUI.ResType.Supply:
				btns = btns2;
				break;
			// C, and any other value, gets Get More.
			default:
				btns = btns1;
				break;
			}
		}

		protected override void OnWindow (bool enabled)
		{
			base.OnWindow (enabled);

			GUI2X.Label (new Rect (0, 0, client.width, client.height - 38), descs [(int)type], GUIStyles.textFieldWhite);

			// The returned label is matched against the button constants. A Get More or Recover
			// first button uses the highlighted button2 style.
			switch (OnGUI_Bottom (btns, new bool[] { enabled, enabled }, new GUIStyle[]
			{ (btns[0] == BTN_GET_MORE || btns[0] == BTN_RECOVER)? GUIStyles.button2 : GUIStyles.button,
					GUIStyles.button }))
			{
			case BTN_CLOSE:
				Close ();
				break;

			case BTN_GET_MORE:
				Close ();

				switch (type)
				{
				case ResType.Crystal:
				{
					ItemResData crystalRes = null;
					int crystalID = 10001;
					if (GameData.gameData.envData.ItemRes.TryGetValue (crystalID, out crystalRes))
					{
						int crystalAmount = 0;
						string resName = crystalRes.Name;
						CityData city = GameData.gameData.userData.CurCity;
						// Adds each producing building's hourly output, scaled by the collection
						// rate as a percentage and floored per building. For example, 300 per hour
						// at rate 150 adds 450.
						foreach (BuildData build in city.Builds.Values)
						{
							if (build.AddResID == crystalID)
								crystalAmount += Mathf.FloorToInt (build.AddResHour * city.ResCollRate / 100);
						}

						new ConsumeUI (PointFuncData.FuncIDs.CrystalApply,
							new Dictionary<string, string>
						{ { "{quantity}", crystalAmount.ToString () }, { "{resName}", resName } },
							null, city.CityID, crystalID).AddToPopup ();
					}
				}
					break;
				case ResType.Gas:
				{
					ItemResData gasRes = null;
					int gasID = 10002;
					if (GameData.gameData.envData.ItemRes.TryGetValue (gasID, out gasRes))
					{
						int gasAmount = 0;
						string resName = gasRes.Name;
						CityData city = GameData.gameData.userData.CurCity;

						foreach (BuildData build in city.Builds.Values)
						{
							if (build.AddResID == gasID)
								gasAmount += Mathf.FloorToInt (build.AddResHour * city.ResCollRate / 100);
						}

						// gasAmount uses the same CrystalApply function id as crystalAmount. The resource id
						// passed in tells the two apart.
						new ConsumeUI (PointFuncData.FuncIDs.CrystalApply,
							new Dictionary<string, string>
						{ { "{quantity}", gasAmount.ToString () }, { "{resName}", resName } },
							null, city.CityID, gasID).AddToPopup ();
					}
				} break;
                case ResType.C:
                    new StoreUI().AddToPopup();
					break;
				}
				break;
			case BTN_RECOVER:
                Close();
                PointFuncData apf;
                if (Data.GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.AP_Recover, out apf))
                {
                    // Costs Point for each started block of 100 missing points. Missing 150 gives
                    // 149 / 100 + 1 = 2 blocks, and missing 100 gives 1.
                    int tp = apf.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                    new ConsumeUI(PointFuncData.FuncIDs.AP_RecoverComfirm, new Dictionary<string, string> { { "{point}", tp.ToString() } }, null, GameData.gameData.userData.RoleID).AddToPopup();
                }
                break;
			}
		}
	}

}
