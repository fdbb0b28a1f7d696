/*
 * Shows a building's description, with the effect text for its current and next level, in a
 * scrolling label. The constructor loads styles and textures and then calls Update. Update gathers
 * the soldier and tech types that the building's resource data lists, sorts the soldiers and
 * stores relation info for each type. OnGUI reruns Update each time timer.Logic() reports true,
 * before drawing. The text is built from the BuildData passed to OnGUI, not from the fields that
 * Update fills.
 */
using System;
using Data;
using Data.Classes;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace MyGUI.BuildingClasses
{
	public class DescBox : IBuildingView
	{
		private List<SoldierResData> soldierResDatas = new List<SoldierResData>();
		private List<TechResData> techResDatas = new List<TechResData>();
		private Dictionary<int, RelInfo> soldierRelInfos = new Dictionary<int, RelInfo>();
		private Dictionary<int, RelInfo> techRelInfos = new Dictionary<int, RelInfo>();
		private Timer timer;
		private VList list;//列表control
		public Dictionary<int, JobData> soldierJobs;
		public Dictionary<int, JobData> techJobs;
		
		private BuildData buildData;
		private int buildID;
		private int cityID;
		private CityData cityData;
		private GUIStyle frameStyle;
		private GUIStyle blankStyle;
		private GUIStyle progressBarFrame;
		private GUIStyle cancelStyle;
		private Texture progressBar;
		private Texture item1;
		private TechIcon techIcon;
		private SoldierIcon soldierIcon;
		private Texture item2;
		private string serialNo;
		private GUIStyle descStyle;
		private ScrollLabel label;
		private Texture lockIcon;
		
		public Rect rect = new Rect();
		public float X { get { return rect.x; } set { rect.x = value; } }
		public float Y { get { return rect.y; } set { rect.y = value; } }
		public float Width { get { return rect.width; } set { rect.width = value; } }
		public float Height { get { return rect.height; } set { rect.height = value; } }
		
		public DescBox(Rect rect, int cityID, int buildID, GUIStyle frameStyle, GUIStyle blankStyle)
		{
			this.rect = new Rect(rect);		
			this.cityID = cityID;
			this.buildID = buildID;
			this.frameStyle = frameStyle;
			this.blankStyle = blankStyle;
			this.list = new VList(44, 4);
			this.timer = new Timer(1000);
			//
			this.progressBarFrame = new GUIStyle();
			this.progressBarFrame.border = new RectOffset(2, 2, 1, 1);
			this.progressBarFrame.normal.background = (Texture2D)Resources.Load("gui/progressBar/frame");
			//
			this.cancelStyle = new GUIStyle();
			this.cancelStyle.normal.background = (Texture2D)Resources.Load("gui/button/close");
			this.cancelStyle.normal.textColor = Color.white;
			this.cancelStyle.active.background = (Texture2D)Resources.Load("gui/button/close");
			this.cancelStyle.border = new RectOffset(4, 5, 4, 5);
			//
			this.progressBar = (Texture)Resources.Load("GUI/progressBar/bar", typeof(Texture));
			this.item1 = (Texture)Resources.Load("icon/res/10001", typeof(Texture));
			this.item2 = (Texture)Resources.Load("icon/res/10002", typeof(Texture));
			this.techIcon = new TechIcon();
			this.soldierIcon = new SoldierIcon();
			this.descStyle = new GUIStyle(GUIStyles.textFieldWhite);
			this.descStyle.alignment = TextAnchor.UpperLeft;
			this.label = new ScrollLabel();
			this.lockIcon = (Texture)Resources.Load("icon/build/lock", typeof(Texture));
			Update();
		}
		
		public void Update()
		{
			// Everything is cleared first so the Add calls below never meet keys from the previous
			// pass. A building under construction ends with empty lists and null job maps.
			this.soldierResDatas.Clear();
			this.techResDatas.Clear();
			this.techRelInfos.Clear();
			this.soldierRelInfos.Clear();
			this.soldierJobs = null;
			this.techJobs = null;
			GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData);
			cityData.Builds.TryGetValue(buildID, out buildData);
			if(buildData != null && buildData.Status != BuildData.BuildStatus.Building){
				this.soldierJobs = GameData.gameData.userData.getSoldierJobs(cityID);
				this.techJobs = GameData.gameData.userData.TechJobs;	
				if(buildData.ResData.ContainSoldier.Length > 0){
					foreach(var res in buildData.ResData.ContainSoldier){
						SoldierResData soldierRes;
						if(GameData.gameData.envData.SoldierRes.TryGetValue(res, out soldierRes)){
							soldierResDatas.Add(soldierRes);
							// Soldier relation info always comes from the first relation entry,
							// and the city's ar_BuildResLoss ability is passed along with it.
							soldierRelInfos.Add(res, DataUtil.GetRelInfo(cityData, soldierRes.Relation[0], cityData.Able.ar_BuildResLoss));
						}
					}
					// Sorts ascending by FightValue; the comparison subtracts the two values.
					soldierResDatas.Sort((x, y)=>{return x.FightValue - y.FightValue;});
				}
				
				if(buildData.ResData.ContainTech.Length > 0){
					foreach(var res in buildData.ResData.ContainTech){
						TechResData techRes;
						if(GameData.gameData.envData.TechRes.TryGetValue(res, out techRes)){
							techResDatas.Add(techRes);
							IDLevelData techData;
							// An unlearned tech uses Relation[0]. A learned tech at level L below
							// MaxLevel uses Relation[L], so level 2 uses Relation[2]. A tech
							// already at MaxLevel gets no entry.
							if(!GameData.gameData.userData.Techs.TryGetValue(techRes.ResID, out techData)){
								techRelInfos.Add(res, DataUtil.GetRelInfo(cityData, techRes, techRes.Relation[0]));
							}
							else if(techData.Level < techRes.MaxLevel){
								techRelInfos.Add(res, DataUtil.GetRelInfo(cityData, techRes, techRes.Relation[techData.Level]));
							}
						}
					}
				}
			}
			// The timer restarts after every pass, including for a building still under
			// construction.
			timer.Start();
		}
		
		public void OnGUI(CityData cityData, BuildData buildData, bool enabled)
		{
			if(timer != null && timer.Logic()){
				Update();
			}
			if(buildData != null){
				string upLvDesc = string.Empty;
				// At level 0 only Relation[0] is shown, with no next-level line.
				if(buildData.Level == 0){
					RelationData last = buildData.ResData.Relation[0];
					if(!string.IsNullOrEmpty(last.Able.Desc)){
						upLvDesc = last.Able.Desc + "\n";
					}		
				}
				else {
					// Relation is indexed by level minus one for the current level and by level
					// for the next. At Level 2 of MaxLevel 5 the text is Relation[1], then "Next
					// Level: " plus Relation[2]. At MaxLevel the next-level line is dropped.
					RelationData last = buildData.ResData.Relation[buildData.Level - 1];
					if(!string.IsNullOrEmpty(last.Able.Desc)){
						upLvDesc = last.Able.Desc + "\n";
					}
					if(buildData.Level < buildData.ResData.MaxLevel){
						RelationData cur = buildData.ResData.Relation[buildData.Level];
						if(!string.IsNullOrEmpty(cur.Able.Desc)){
							upLvDesc += "Next Level: " + cur.Able.Desc;
						}
					}	
				}
				label.OnGUI(rect, buildData.ResData.Desc + "\n" + upLvDesc, new RectOffset(8, 8, 8, 8), frameStyle, descStyle, enabled);
			}
		}

		public void Release()
		{
		}
	}
}
