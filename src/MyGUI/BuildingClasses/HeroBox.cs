/*
 * Lists a city's heroes in a scrolling list above two buttons, Battle and Hero List, which open
 * popups. The constructor seeds the list from the city in GameData. OnGUI then replaces the list
 * from the passed CityData each time the timer fires. ItemOnGUI draws each row and opens the
 * hero's popup when the row is tapped.
 */
using System.Xml.Linq;
using Data;
using Data.Classes;
using Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyGUI.BuildingClasses
{
	public class HeroBox : IBuildingView
	{
		private GUIStyle itemFrameStyle;
		private VList list;//列表control
		private List<HeroData> heroList = new List<HeroData>();
		
		private Timer timer;
		private string cmdCode;
		private HeroIcon icon;
		public Rect boxRect;
		public Rect detailsRect;
		public Rect battleRect;
		public Rect timeRect;
		private int cityID;
		private int buildID;
		private GUIStyle blankStyle;

		public Rect rect = new Rect();
		public float X { get { return rect.x; } set { rect.x = value; } }
		public float Y { get { return rect.y; } set { rect.y = value; } }
		public float Width { get { return rect.width; } set { rect.width = value; } }
		public float Height { get { return rect.height; } set { rect.height = value; } }
		
		public void OnGUI(CityData cityData, BuildData buildData, bool enabled)
		{
			// When cityData is null the last list is kept. Because ToList makes a new list, later
			// dictionary changes show only at the next tick.
			if(timer != null && timer.Logic() && cityData != null){
				this.heroList = cityData.Heros.Values.ToList();
			}
			GUI2X.BeginGroup(rect);
			list.OnGUI<HeroData>(enabled, boxRect, heroList, ItemOnGUI, blankStyle); 
			GUI.enabled = enabled;
			if(SoundButton.OnGUI(detailsRect, "Hero List", GUIStyles.button)){
				Game.game.popupManager.AddPopup(new HeroListUI(cityID, buildID));
			}
			GUI.enabled = enabled;
			if(SoundButton.OnGUI(battleRect, "Battle", GUIStyles.button)){
				Game.game.popupManager.AddPopup(new MonsterMapUI2());
			}
			GUI.enabled = true;
			GUI2X.EndGroup();
		}
		
		public void ItemOnGUI(bool enabled, Rect clip, Rect itemRect, HeroData data)
		{
			// Row layout: a 38-square icon at 4,4 and the name line from x 50, y 2. Below it,
			// HP/EP and Atk/Def sit in two 70-wide columns at x 50 and 120, at y 16 and 30.
			Rect tmpRect1 = new Rect(4, 4, 38, 38);
			Rect tmpRect2 = new Rect(tmpRect1.x + tmpRect1.width + 8, 2, 160, 14);
			Rect tmpRect3 = new Rect(tmpRect2.x, tmpRect2.y + tmpRect2.height, 70, 14);
			Rect tmpRect4 = new Rect(tmpRect3.x + tmpRect3.width, tmpRect3.y, 70, 14);
			Rect tmpRect5 = new Rect(tmpRect3.x, tmpRect3.y + tmpRect3.height, 70, 14);
			Rect tmpRect6 = new Rect(tmpRect5.x + tmpRect5.width, tmpRect5.y, 70, 14);
			GUI2X.BeginGroup(itemRect, itemFrameStyle);
			icon.OnGUI(tmpRect1, data.Head, data.Quality);
			QualityLabel.OnGUI(tmpRect2, data.HeroName + " (Lv: " + data.Level + ")", data.Quality, GUIStyles.textFieldWhite);
			GUI2X.Label(tmpRect3, "HP: " + data.HP, GUIStyles.textFieldWhite);
			GUI2X.Label(tmpRect4, "EP: " + data.MP, GUIStyles.textFieldWhite);
			GUI2X.Label(tmpRect5, "Atk: " + data.Attack, GUIStyles.textFieldWhite);
			GUI2X.Label(tmpRect6, "Def: " + data.Armor, GUIStyles.textFieldWhite);
			GUI2X.EndGroup();
			if(enabled && GUITouch.IsClick){	
				 // The click must land in the visible part of the row, so a row partly scrolled
				 // out only reacts where it shows.
				 if(itemRect.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint( GUITouch.position ))){
				    Game.sfxSource.PlayOneShot(Sound.Button);
				    Game.game.popupManager.AddPopup(new HeroUI(cityID, data.HeroID));
				 }
			}				
		}
		
		public HeroBox(Rect rect, int cityID, int buildID, GUIStyle itemFrameStyle, GUIStyle bannerStyle, GUIStyle blankStyle)
		{
			this.cityID = cityID;
			this.buildID = buildID;
			this.rect = new Rect(rect);
			this.itemFrameStyle = itemFrameStyle;
			this.blankStyle = blankStyle;
			// For a 200-high box, detailsRect sits at y 174, battleRect at y 144, and the hero
			// list fills y 0 to 140.
			this.detailsRect = new Rect(0, this.rect.height - 26, this.rect.width, 26);
			this.battleRect = new Rect(0, detailsRect.y - 26 - 4, this.rect.width, 26);
			this.boxRect = new Rect(0, 0, rect.width, 0);
			this.boxRect.height = this.battleRect.y - 4 - this.boxRect.y;
			this.list = new VList(46, 4);
			icon = new HeroIcon();
			timer = new Timer(1000);
			timer.Start();
			CityData city = null;
			// If the city is not in GameData, the list stays empty until a tick supplies a
			// CityData.
			if(GameData.gameData.userData.Citys.TryGetValue(cityID, out city)){
				this.heroList = city.Heros.Values.ToList();	
			}
		}
		
		public void Release(){
		}
	}
}
