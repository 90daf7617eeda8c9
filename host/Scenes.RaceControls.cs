// The race's controls as the InGame scene holds them: the cards, the weather forecast card's popup, the route
// helper, the main controls popup with its route suggestion popup, and the in-race menu.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Added once the scene is wired: its references are set here.</summary>
        static void RaceControls(GameObject managers, GameObject ui, GameObject controls, GameObject map)
        {
            MapDisplayGrid grid = map.GetComponent<MapDisplayGrid>();
            Singleton<CardsManager>(Child(managers, "CardsManager", null));
            foreach (OptionStockDisplay stock in controls.GetComponentsInChildren<OptionStockDisplay>(true))
            {
                Set(stock, "m_type", stock.GetComponentInParent<ProgramControlListManager>() != null ? BoatCardType.PR : BoatCardType.WP);
            }
            Own(Singleton<NavigationHelper>(Child(managers, "NavigationHelper", null)), "m_grid", grid);
            WeatherForecastCard(ui);

            // the controls popups' stack: the main controls (live TWA, the route button) and the route suggestion
            ControlsPopupManager manager = controls.GetComponent<ControlsPopupManager>();
            Own(manager, "m_popupsContainer", controls.transform);
            OverlayPopupMainControlsPopup main = Popup<OverlayPopupMainControlsPopup>(controls, "PopupMainControls");
            Set(main, "m_type", OverlayPopupBase.Type.ControlsMain);
            Own(manager, "m_controlsPopup", main);
            Own(main, "m_mapInputs", map.GetComponent<WorldMapInputs>());
            Own(map.GetComponent<WorldMapInputs>(), "mainControlsPopup", main);
            GameObject mainContainer = Inside(main, "m_labelTWA", "m_labelTwaSide", "m_iconTwaTransform", "LegButtons", "RecordButtons");
            OverlayPopupBase route = Popup<OverlayPopupBase>(controls, "PopupRouteSuggestion");
            Set(route, "m_type", OverlayPopupBase.Type.ControlsMain);
            OnClick(Child(mainContainer, "BtnRouteSuggestion", null, typeof(Button)), route.Open);
            RoadSuggestionControlManager helper = Singleton<RoadSuggestionControlManager>(Child(Inside(route), "RouteSuggestion", null));
            Own(helper, "popup", route);
            Own(helper, "m_grid", grid);
            GameObject before = Field<GameObject>(helper, "BeforePurchaseContainer");
            Under(before, Field<Component>(helper, "cardCostText"));
            Under(Child(before, "Stock", null), Field<Component>(helper, "cardPossessedText"), Field<GameObject>(helper, "redCirclePicto").transform);
            OnClick(Child(before, "BtnPurchase", null, typeof(Button)), helper.OnPurchaseButtonClick);
            GameObject after = Field<GameObject>(helper, "AfterPurchaseContainer");
            Under(after, Field<Component>(helper, "sailNameText"), Field<Component>(helper, "sailIcon"), Field<Component>(helper, "sailSpeedValueText"), Field<Component>(helper, "sailSpeedUnitText"),
                Field<Component>(helper, "headAngleText"), Field<Component>(helper, "twaAngleText"), Field<Component>(helper, "twaSideText"), Field<GameObject>(helper, "validateRoadButton").transform);
            GameObject validate = Field<GameObject>(helper, "validateRoadButton");
            validate.AddComponent<Button>();
            OnClick(validate, helper.OnValidateRoadClick);

            // the in-race menu, opened from the HUD's menu button
            GameObject menus = Child(ui, "MenuPopups", null);
            Singleton<MenuPopupManager>(menus);
            OverlayPopupMenu menu = Popup<OverlayPopupMenu>(menus, "PopupMenu");
            Set(menu, "m_type", OverlayPopupBase.Type.Menu);
            Inside(menu, "profileButton", "m_btnMyCards", "m_btnRankings", "m_btnBrandingCode");
            OnClick(Child(ui, "BtnMenu", null, typeof(Button)), menu.Toggle);
        }

        /// <summary>The weather forecast card's popup beside the forecast times' list, opened by the HUD's weather button.</summary>
        static void WeatherForecastCard(GameObject ui)
        {
            GameObject go = Child(ui, "MeteoSystem", null, typeof(RectTransform));
            MeteoSystemControlManager meteo = go.AddComponent<MeteoSystemControlManager>();
            WindsListController list = ui.GetComponentInChildren<WindsListController>(true);
            Own(meteo, "windsListController", list);
            Own(list, "meteoPurchasePopup", meteo);
            list.gameObject.AddComponent<CanvasGroup>(); // the list dims while the forecast is locked
            GameObject popup = Field<GameObject>(meteo, "meteoSystemPopupContainer");
            Own(meteo, "fadeUI", popup.AddComponent<FadeUI>());
            GameObject content = Field<GameObject>(meteo, "contentContainer");
            Under(popup, content.transform, Field<GameObject>(meteo, "loadingContainer").transform, Field<GameObject>(meteo, "brandingContainer").transform,
                Field<GameObject>(meteo, "m_defaultMainPanelBg").transform, Field<GameObject>(meteo, "m_circleCutMainPanelBgContainer").transform);
            Under(content, Field<Component>(meteo, "cardCostText"));
            Under(Child(content, "Stock", null), Field<Component>(meteo, "cardPossessedText"), Field<GameObject>(meteo, "redCirclePicto").transform);
            OptionStockDisplay stock = Child(content, "StockDisplay", null, typeof(OptionStockDisplay)).GetComponent<OptionStockDisplay>();
            Set(stock, "m_type", BoatCardType.WF);
            OnClick(Child(content, "BtnPurchase", null, typeof(Button)), meteo.PurchaseCardMeteoSystem);
            Under(Field<GameObject>(meteo, "brandingContainer"), Field<Component>(meteo, "brandingLinkBtn"), Field<Component>(meteo, "brandingLogo"));
            OnClick(Child(ui, "BtnWeather", null, typeof(Button)), meteo.Toggle);
        }
    }
}
