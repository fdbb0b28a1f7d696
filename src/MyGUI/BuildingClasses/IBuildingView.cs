/*
 * Contract for drawing one city building from city and building data, plus Release.
 */
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI.BuildingClasses
{
    /// <summary>
    /// 如果要自己写一个城市建筑物的展示，只需要继承此接口就可以啦
    /// </summary>
    interface IBuildingView
    {
        void OnGUI(CityData cityData, BuildData buildData, bool enabled);

        void Release();
    }

}
