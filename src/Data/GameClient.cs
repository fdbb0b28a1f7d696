/*
 * Declares a parameterless global event delegate, the GameCmd enum that numbers the client's game
 * commands, and the GameEventHandler delegate that receives GameEventArgs.
 */
using UnityEngine;
using Data;
using Data.Classes;
using MyGUI;
using System.Net.Sockets;

public delegate void GlobalEventHandler();

namespace Data
{
    public enum GameCmd
    {
        /// <summary>
        /// Unkown is pinned to 0 and every later member takes the next integer in declaration
        /// order, so inserting, removing or reordering a member changes the numeric value of every
        /// member after it.
        /// </summary>
        Unkown = 0,
        Stage_DemonList,
        Guild_Info,
        Guild_SetNotice,
        Guild_SetRight,
        Guild_Add,
        Guild_Log,
        Guild_New,
        Guild_Kick,
        Guild_MasterChange,
        Guild_Leave,
        Guild_SetTax,
        Guild_Remove,
        Guild_Donate,
        Guild_List,
        Guild_LevelUp,
        Map_StarInfo,
        Map_CityInfo,
        War_Play,
        War_Result,
        War_Get,
        War_StatusCheck,
        War_AttackDemonResult,
        View_RoleInfo,
        View_HeroInfo,
        My_HeroShopList,
        My_HeroEditFormation,
        My_HeroAttack,
        My_HeroSetSkill,
        My_HeroAddPoint,
        My_HeroTrans,
        My_HeroShopBuy,
        My_HeroSend,
        My_HeroAttackDemon,
        My_HeroAttackDemon2,
        My_HeroActionCancel,
        My_HeroDownSkill,
        My_HeroFormationSet,
        My_HeroDel,
        My_HeroHelpAgainst,
        My_HeroArenaInfo,
        My_HeroArenaChallenge,
        My_HeroArenaChallengeResult,
        My_EquipAssginHero,
        My_EquipNew,
        My_EquipRemove,
        My_EquipMake,
        My_CityCollectRes,
        My_CityDel,
        My_CityRepairStrong,
        My_SoldierAssign,
        My_SoldierMake,
        My_TechUp,
        My_BuildDel,
        My_BuildNew,
        My_BuildUp,
        My_TaskGet,
        My_TaskList,
        My_TaskSubmit,
        My_NewerTaskSubmit,
        My_JobStop,
        My_Heart,
        My_AddPoint,
        My_SNSInfo,
        Mail_Delete,
        Mail_Send,
        Mail_Opr,
        Mail_Read,
        Server_OrderHero,
        Server_OrderRole,
        Server_OrderArena,
        Chat_Send,
        Chat_Read,
		/// <summary>
		/// These members continue the same numbering after the Chat commands, so a command appended
		/// at the end leaves all earlier values unchanged.
		/// </summary>
		My_FuncUse,
		My_CityHelpAgainstKick,
		My_CityHelpAgainstList,
		My_FoceUpdate,
		My_EventList,
		My_EventShare,
		My_GameComment,
		My_GetLastDailyShareTime,
		My_DailyShare
	}

    public delegate void GameEventHandler(GameEventArgs args);
}
