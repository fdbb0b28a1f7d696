/*
 * Shows a grid of every soldier type of one class, with the count the city holds, and opens a
 * soldier popup when a cell is tapped. At most every three seconds, OnGUI rebuilds the list from
 * the game's soldier definitions and the passed city's soldiers. Between rebuilds it draws the
 * cached list through the grid each frame, with SoldierIcon painting each cell.
 */
using System.Collections.Generic;
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI.BuildingClasses
{
	public class CitySoldierTitle : IBuildingView
	{
		private SoldierIcon renderer;
		/// <summary>
		/// This starts at 0, so the first rebuild waits until Time.time passes 3. Until then
		/// citySoldiers is null and nothing is drawn.
		/// </summary>
		private float preTime = 0;
		
		private int clazz;
		private CityData cityData;
		private int cityID;
		private List<IDCountData> citySoldiers;
		private VGrid grid;
		private GUIStyle blankStyle;

		public Rect rect = new Rect();
		public float X { get { return rect.x; } set { rect.x = value; } }
		public float Y { get { return rect.y; } set { rect.y = value; } }
		public float Width { get { return rect.width; } set { rect.width = value; } }
		public float Height { get { return rect.height; } set { rect.height = value; } }

		public CitySoldierTitle(Rect rect, int clazz, int cityID, GUIStyle blankStyle)
		{
			this.rect = new Rect(rect);	
			this.clazz = clazz;
			this.cityID = cityID;
			this.blankStyle = blankStyle;
			this.renderer = new SoldierIcon();
			this.grid = new VGrid(40, 40, 8, 8);
		}
		
		public void OnGUI(CityData cityData, BuildData buildData, bool enabled)
		{
			if(Time.time - preTime > 3f){
				preTime = Time.time;
				List<SoldierResData> dataList = new List<SoldierResData>();
				foreach(var data in GameData.gameData.envData.SoldierRes){
					if(data.Value.Class == clazz){
						dataList.Add(data.Value);
					}
				}
				dataList.Sort();
				List<IDCountData> citySoldiers = new List<IDCountData>();
				foreach(var d in dataList){
					IDCountData data = null;
					if(cityData.Soldiers.TryGetValue(d.ResID, out data)){
						citySoldiers.Add(data);
					}
					else{
						// A type the city lacks gets a zero-count entry, so each type of the class
						// keeps its cell.
						citySoldiers.Add(new IDCountData(d.ResID, 0));
					}
				}
				this.citySoldiers = citySoldiers;
			}
			if(citySoldiers != null){
				grid.OnGUI(enabled, rect, citySoldiers, (enabled2, clip2, r2, data2)=>{
					renderer.OnGUI(r2, data2.ID, data2.Count);
					if(enabled2 && GUITouch.IsClick && !GameData.gameData.cmdLock){
						// Intersecting with the clip rect stops a tap on the scrolled-off part of
						// a cell from opening the popup.
						if(r2.Intersect(clip2).Contains(GUI2X.ScreenToGUIPoint( GUITouch.position ))){
							Game.sfxSource.PlayOneShot(Sound.Button);
							Game.game.popupManager.AddPopup(new SoldierUI(data2.ID));
						}
					}
				}, blankStyle);
			}
		}

		public void Release()
		{
		}
	}
}
