// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are editor content, so a
// loaded scene is a live root "Objects" holding one child that carries the screen view the scene
// stands for (from the table below), its null serialized fields filled with blank objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Makes scene loading follow the frame loop: LoadSceneAsync only queues the name with a new
    /// AsyncOperation. CompletePending, run by the frame loop, builds each queued scene's objects
    /// from the table and links their fields. It then renames and activates those objects and marks
    /// the operation done. LoadSceneMode here has only Additive, unlike Unity, which also has
    /// Single.
    /// </summary>
    public enum LoadSceneMode { Additive = 1 }

    public static class SceneManager
    {
        // Scene name -> full name of the component the scene carries (resolved at run time in the
        // loaded assemblies). From each ScreenController's SceneName and the view it uses; the
        // nine marked * have no controller in src/ and take the name of their view. A scene with
        // more objects lists them separated by ';', the components of one object by '+'; an object
        // written "_field:Types" is the one the scene's fields of that name hold (the field's
        // component on it), "A/B:" one with no component under the object A, and "B=NAME" one
        // that the fields find as B and that goes by NAME once linked.
        private static readonly Dictionary<string, string> s_Scenes = new Dictionary<string, string>
        {
            { "Scr_Achievements", "Game.Screens.ScreenViewAchievements;UnityEngine.UI.ScrollRect+ScrollAchievementsController" },
            { "Scr_AdnCenter", "Game.Screens.ScreenViewAdnCenter" },
            { "Scr_AdnPopup", "Game.Screens.ScreenViewAdnPopup" },
            { "Scr_AlreadyBuildingPopUp", "Game.Screens.ScreenViewAlreadyBuildingPopUp" },
            { "Scr_Autocollect", "ScreenViewAutocollect" },
            { "Scr_BiomaSelect", "Game.Screens.ScreenViewSelectBioma" },
            { "Scr_BreedingCenter_new", "Game.Screens.ScreenViewBreedingCenter" },
            { "Scr_CharacterTip", "Game.Screens.ScreenViewCharacterTip" },
            { "Scr_CheatPopUp", "Game.Screens.ScreenViewCheatPopUp" },
            { "Scr_Cheats", "Game.Screens.ScreenViewCheats" },
            { "Scr_Collection", "Game.Screens.ScreenViewCollection" },
            { "Scr_ConectError", "Game.Screens.ScreenViewConnectError" },
            { "Scr_DailyRewards", "Game.Screens.ScreenViewDailyRewards" },
            { "Scr_DeleteInventoryItemPopUp", "ScreenViewPopupDeleteInventoryItem" },
            { "Scr_EventsCompleted", "Game.Screens.ScreenViewEventCompleted" },
            { "Scr_GeneticReserveDonateRequest", "Game.Screens.ScreenViewGeneticReserveDonateRequest" },
            { "Scr_GenericPopUp", "ScreenViewPopupGeneric" },
            { "Scr_Habitat", "Game.Screens.ScreenViewHabitat" },
            { "Scr_Headquarters", "Game.Screens.ScreenViewHeadquarters;_items0:HeadquartersItemView;_items1:HeadquartersItemView;_items2:HeadquartersItemView;_items3:HeadquartersItemView;_items4:HeadquartersItemView;_items5:HeadquartersItemView" },
            { "Scr_HUD", "Game.Screens.ScreenViewHUD" },
            { "Scr_IAP", "Game.Screens.ScreenViewIAP" },
            { "Scr_Inventory", "Game.Screens.ScreenViewInventory" },
            { "Scr_InvestigationCenter", "Game.Screens.ScreenViewInvestigation" },
            { "Scr_Languages", "Game.Screens.ScreenViewLanguages" },
            { "Scr_LeaderboardRewardsPopUp", "Game.Screens.ScreenViewLeaderboardRewardsPopUp" },
            { "Scr_LevelUp", "Game.Screens.ScreenViewLevelUp" },
            { "Scr_LoadSaveScene", "Game.Screens.ScreenViewLoadSaveScene" },
            { "Scr_MailOffice", "Game.Screens.ScreenViewMailOffice" },
            { "Scr_MailOfficeReward", "Game.Screens.ScreenViewZooReward" },
            { "Scr_Map", "BoardBehaviour+RegionInputBehaviour;ZooCameraBehaviour+UnityEngine.Camera;Game.Screens.ScreenViewMap;UnlockRegionButton;_groupEditionMode:EditionModeBehaviour;_groupBuyMode:BuyModeBehaviour;_groupPlaceFromInventoryMode:PlaceFromInventoryModeBehaviour" },
            // The daily panel of the content's daily, holding its button, exclamation and cursor.
            { "Scr_MapHUD", "Game.Screens.ScreenViewMapHUD;_dailyMissionButtonPanels0=Mission_Daily_001:;_dailyMissionButtonPanels0/_dailyMissionButtons0:;_dailyMissionButtonPanels0/_dailyMissionPanelExclamations0:;_dailyMissionButtonPanels0/_dailyMissionPanelSelected0:" },
            { "Scr_Missions", "Game.Screens.ScreenViewMissions" },
            { "Scr_MissionsCompleted", "Game.Screens.ScreenViewMissionsCompleted" },
            { "Scr_NoResources", "Game.Screens.ScreenViewNoResources" },
            { "Scr_Options", "Game.Screens.ScreenViewOptions" },
            { "Scr_PopUpNewAchievement", "Game.Screens.ScreenViewNewAchievement" },
            { "Scr_Profile", "Game.Screens.ScreenViewProfile" },
            { "Scr_RescueCenter", "Game.Screens.ScreenViewRescueCenter" },
            { "Scr_RescueTeamPopUp", "Game.Screens.ScreenViewRescueTeamPopUp" },
            { "Scr_RestoreAccount", "Game.Screens.ScreenViewRestoreAccount" },
            { "Scr_SelectAnimal", "Game.Screens.ScreenViewSelectAnimal" },
            { "Scr_ServerPopupInfo", "Game.Screens.ScreenViewServerPopupInfo" },
            { "Scr_ServerPopupMaintenance", "Game.Screens.ScreenViewServerPopupMaintenance" },
            { "Scr_ServerPopupPromotion", "Game.Screens.ScreenViewServerPopupPromotion" },
            { "Scr_ServerPopupUpdate", "Game.Screens.ScreenViewServerPopupUpdate" },
            { "Scr_Services", "Game.Screens.ScreenViewServices" },
            { "Scr_Shop", "Game.Screens.ScreenViewShop;UnityEngine.UI.ScrollRect+Game.Screens.Components.ScrollItemsShopBehaviour;ShopRenderTextureController" },
            { "Scr_Social", "Game.Screens.ScreenViewSocial" },
            { "Scr_SpecialOffer", "ScreenViewSpecialOffer" },
            { "Scr_Splash", "Game.Screens.ScreenViewSplash" },
            { "Scr_Stats", "Game.Screens.ScreenViewStats" },
            { "Scr_VideoRewards", "Game.Screens.ScreenViewVideoRewards" },
            { "Scr_BreedingNewAnimal", "Game.Screens.ScreenViewBreedingNewAnimal" },             // *
            { "Scr_BreedingPopUp", "Game.Screens.ScreenViewBreedingPopup" },                     // *
            { "Scr_Credits", "Game.Screens.ScreenViewCredits" },                                 // *
            { "Scr_Event", "Game.Screens.ScreenViewEvent" },                                     // *
            { "Scr_Hothouse", "ScreenViewHothouse" },                                            // *
            { "Scr_Leaderboard", "Game.Screens.ScreenViewLeaderboard" },                         // *
            { "Scr_ServerLoading", "Game.Screens.ScreenViewServerLoading" },                     // *
            { "Scr_ServerPopupGeneric", "Game.Screens.ScreenViewServerPopupGeneric" },           // *
            { "Scr_ServerPopupGenericIcon", "Game.Screens.ScreenViewServerPopupGenericIcon" },   // *
        };

        private static readonly List<KeyValuePair<string, AsyncOperation>> s_Pending = new List<KeyValuePair<string, AsyncOperation>>();
        private static readonly List<string> s_Loaded = new List<string>();

        /// <summary>
        /// The mode is ignored, so no other scene is unloaded, and the operation stays undone until
        /// the next CompletePending. A name missing from the table still yields an empty root
        /// "Objects" and a finished operation, unlike Unity, which logs an error and returns null
        /// for a scene it can't load.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        /// <summary>
        /// Only the name is dropped from the loaded list; the scene's objects stay live, unlike
        /// Unity, which destroys them.
        /// </summary>
        public static bool UnloadScene(string sceneName) { return s_Loaded.Remove(sceneName); }

        // Called by the frame loop: scenes asked for before this frame appear now.
        internal static void CompletePending()
        {
            KeyValuePair<string, AsyncOperation>[] due = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (KeyValuePair<string, AsyncOperation> p in due)
            {
                try { CreateContent(p.Key); }
                catch (Exception e) { Debug.LogException(e); }
                s_Loaded.Add(p.Key);
                p.Value.m_IsDone = true;
            }
        }

        private static void CreateContent(string sceneName)
        {
            GameObject root = new GameObject("Objects");
            string entry;
            if (!s_Scenes.TryGetValue(sceneName, out entry)) return;
            List<GameObject> objects = new List<GameObject>();
            List<Component> components = new List<Component>();
            Dictionary<GameObject, string> renamed = new Dictionary<GameObject, string>();
            foreach (string objectEntry in entry.Split(';'))
            {
                GameObject go = null;
                string[] named = objectEntry.Split(':');
                string[] path = named[0].Split('=')[0].Split('/');
                if (named.Length > 1 && named[1].Length == 0)
                {
                    go = new GameObject(path[path.Length - 1]);
                    go.SetActive(false);
                    go.transform.SetParent(path.Length > 1 ? objects.Find(o => o.name == path[0]).transform : root.transform, false);
                    objects.Add(go);
                    components.Add(go.transform);
                    if (named[0].Contains("=")) renamed[go] = named[0].Split('=')[1];
                    continue;
                }
                foreach (string typeName in named[named.Length - 1].Split('+'))
                {
                    Type type = FindType(typeName);
                    if (type == null) { Debug.LogWarning("Scene " + sceneName + ": type " + typeName + " is not loaded"); continue; }
                    if (go == null)
                    {
                        go = new GameObject(named.Length > 1 ? named[0] : type.Name);
                        go.SetActive(false);
                        go.transform.SetParent(root.transform, false);
                        objects.Add(go);
                    }
                    components.Add(go.AddComponent(type));
                }
            }
            // Serialized references between the scene's own objects are linked before blank ones
            // are made, as the scene file would hold them.
            foreach (GameObject go in objects)
                foreach (Component c in go.GetComponents<Component>())
                    if (!(c is Transform)) Host.FillBlankFields(c, components);
            foreach (KeyValuePair<GameObject, string> r in renamed) r.Key.name = r.Value;
            foreach (GameObject go in objects) go.SetActive(true);
        }

        internal static Type FindType(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName, false);
                if (t != null) return t;
            }
            return null;
        }

        internal static void Clear() { s_Pending.Clear(); s_Loaded.Clear(); }
    }
}
